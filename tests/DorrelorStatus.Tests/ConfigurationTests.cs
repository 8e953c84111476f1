/*
 * Checks that the main and configuration view models act on one DorrelorPrinterManager: opening
 * configuration, validating a custom address that answers and one that does not, and what closing
 * configuration applies. Most tests take their manager from NewManager, so each starts with its
 * own settings file and a finished first discovery. Each test then runs commands and pumps the
 * dispatcher until the asynchronous result shows.
 */
using System.Linq;
using De.Lantavo.BroadcastSearch;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.DorrelorStatus;
using Xunit;
using static DorrelorStatus.Tests.TestPrinters;

namespace DorrelorStatus.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Closing must leave configuration mode at once; pumping until no discovery runs lets any
        /// discovery started by closing end before the caller asserts on the printer list.
        /// </summary>
        private static void Close(DorrelorPrinterManager manager, ConfigurationViewModel configuration)
        {
            configuration.CloseConfigurationCommand.Execute(null);
            Assert.False(configuration.IsInConfiguration);
            Pump(() => !manager.IsDiscovering);
        }

        [Fact]
        public void TheLocatorJoinsBothViewModelsToOneManager()
        {
            // Here the locator, not NewManager, creates the manager, so Isolate runs first to give
            // it a fresh settings folder, messenger and dispatcher.
            Isolate();
            var locator = new DorrelorStatusViewModelLocator();
            var main = locator.MainViewModel;
            var configuration = locator.ConfigurationViewModel;
            Pump(() => !main.PrinterManager.IsDiscovering);

            main.ConfigurationCommand.Execute(null);
            Assert.True(configuration.IsInConfiguration);
            configuration.ValidateDorrelorPrinter(new DorrelorPrinter { IpAddressOrHostname = Found });
            // Validation started from the configuration view model showing at once in the main
            // view model is how this test sees that the locator joined both to one manager.
            Assert.True(main.IsValidating);
            Pump(() => !main.IsValidating);
            DorrelorStatusViewModelLocator.ClearMainViewModel();
            DorrelorStatusViewModelLocator.ClearConfigurationViewModel();
        }

        [Fact]
        public void ValidatingACustomAddressReplacesItsRowWithThePrinter()
        {
            var manager = NewManager(WithCustomPrinter(Custom));
            var main = new MainViewModel(manager);
            var configuration = new ConfigurationViewModel(manager);
            main.ConfigurationCommand.Execute(null);
            Assert.True(configuration.IsInConfiguration);

            // The row is read again after pumping because validation is expected to put the
            // printer that answered in its place, carrying the reported model and agent.
            configuration.ValidateCustomPrinterCommand.Execute(configuration.CustomPrinters.Single());
            Assert.True(configuration.IsValidating);
            Assert.True(main.IsValidating);
            Pump(() => !manager.IsValidating);

            var row = configuration.CustomPrinters.Single();
            Assert.Equal("DORRELOR 500", row.PrinterModel);
            Assert.Equal(Custom, row.DorrelorAgent.IpAddress);
            Assert.False(configuration.IsValidating);
        }

        [Fact]
        public void ValidatingAnAddressWhereNothingAnswersReportsFailure()
        {
            var manager = NewManager(WithCustomPrinter(Silent));
            var configuration = new ConfigurationViewModel(manager);
            configuration.GetData();
            var row = configuration.CustomPrinters.Single();
            PrinterActionFinishedEventArgs result = null;
            manager.ValidationFinished += (s, e) => result = e;

            configuration.ValidateDorrelorPrinter(row);
            Pump(() => result != null);

            Assert.False(result.Success);
            Assert.Null(result.Printer);
            Assert.Same(row, configuration.CustomPrinters.Single());
        }

        [Fact]
        public void ClosingRemovesDeletedCustomPrintersAndSwitchesUnits()
        {
            var manager = NewManager(WithCustomPrinter(Custom));
            var main = new MainViewModel(manager);
            var configuration = new ConfigurationViewModel(manager);
            main.ConfigurationCommand.Execute(null);

            // Deleting the only custom printer and switching to imperial are expected to take
            // effect only on close.
            configuration.DeleteCustomPrinterCommand.Execute(configuration.CustomPrinters.Single());
            configuration.ChangeUnitCommand.Execute(LantavoUnitSystem.Imperial);
            Close(manager, configuration);

            var printer = manager.DorrelorPrinters.Single();
            Assert.Equal(Found, printer.IPAddress);
            Assert.Empty(manager.CurrentSettings.CustomPrinters);
            Assert.True(LantavoConversion.CurrentSystem.IsImperial);
            main.GetPrinterDetailCommand.Execute(printer);
            Pump(() => printer.LastUpdated != null && printer.BusyMessage == null);
            // The roll width that reads 914mm in metric becomes 914 / 25.4 ≈ 35.98, which rounds
            // to 36.0 at the imperial unit's one decimal.
            Assert.Equal("36.0\" x 60.0\"\rBond Paper", printer.Roll1Media);
        }

        [Fact]
        public void ClosingWithAnotherCommunityClearsThePrintersAndAsksWithIt()
        {
            var manager = NewManager(WithCustomPrinter(Custom));
            var configuration = new ConfigurationViewModel(manager);
            configuration.GetData();

            configuration.SNMPCommunity = "private";
            Close(manager, configuration);

            Assert.Equal("private", manager.SnmpCommunity);
            Assert.Empty(manager.DorrelorPrinters);
        }

        [Fact]
        public void ClosingWithIPv4OnlyChangedHidesAndShowsIPv6Printers()
        {
            var manager = NewManager();
            var v6 = new DorrelorPrinter { IPAddress = "::1", DorrelorAgent = new LantavoDorrelorAgent { IpAddress = "::1" } };
            manager.DorrelorPrinters.Add(v6);
            var main = new MainViewModel(manager);
            var configuration = new ConfigurationViewModel(manager);
            main.SelectedDorrelorPrinter = v6;

            main.ConfigurationCommand.Execute(null);
            configuration.IPv4Only = true;
            Close(manager, configuration);
            Assert.Equal("True", v6.IsFiltered);
            Assert.Equal("False", manager.DorrelorPrinters.Single(p => p.IPAddress == Found).IsFiltered);
            Assert.Null(main.SelectedDorrelorPrinter);

            main.ConfigurationCommand.Execute(null);
            configuration.IPv4Only = false;
            Close(manager, configuration);
            Assert.Equal("False", v6.IsFiltered);
        }
    }
}
