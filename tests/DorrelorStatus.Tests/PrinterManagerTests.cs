using System.Linq;
using De.Lantavo.BroadcastSearch;
using De.Lantavo.DorrelorStatus;
using Xunit;
using static DorrelorStatus.Tests.TestPrinters;

namespace DorrelorStatus.Tests
{
    public class PrinterManagerTests
    {
        [Fact]
        public void DiscoveryListsFoundAndCustomPrintersAndTheViewModelFollowsTheFlag()
        {
            var manager = NewManager(WithCustomPrinter(Custom));
            var main = new MainViewModel(manager);

            // Discovery probes only the address TestPrinters puts in SNMP_BROADCAST_ADDRESS, so
            // Found comes from discovery and Custom from settings; sorting makes the check
            // independent of list order.
            Assert.Equal(new[] { Found, Custom }, manager.DorrelorPrinters.Select(p => p.IPAddress).OrderBy(a => a));
            var printer = manager.DorrelorPrinters.First(p => p.IPAddress == Custom);
            Assert.Equal("DORRELOR 500", printer.PrinterModel);
            Assert.Equal("2.1.0", printer.SoftwareVersion);
            Assert.Equal("1.7.3", printer.FirmwareVersion);

            manager.StartPrinterDiscovery();
            Assert.True(main.IsDiscovering);
            Pump(() => !manager.IsDiscovering);
            Assert.False(main.IsDiscovering);
            // A second discovery over the same two printers must not add duplicates.
            Assert.Equal(2, manager.DorrelorPrinters.Count);
        }

        [Fact]
        public void SelectingAPrinterReadsAndMapsItsDetails()
        {
            var manager = NewManager();
            var main = new MainViewModel(manager);
            var printer = manager.DorrelorPrinters.Single();

            main.GetPrinterDetailCommand.Execute(printer);
            Assert.Same(printer, main.SelectedDorrelorPrinter);
            // LastUpdated alone could be set before the read ends, so the pump also waits for
            // BusyMessage to clear.
            Pump(() => printer.LastUpdated != null && printer.BusyMessage == null);

            // The trailing space is part of the expected status text, as in the paper jam case
            // below.
            Assert.Equal("Ready ", printer.StatusMessage);
            Assert.Equal("914mm x 152mm\rBond Paper", printer.Roll1Media);
            Assert.EndsWith("Media75.png", printer.Roll1Quantity);
            Assert.Equal("210mm\rPlain Paper", printer.Roll2Media);
            Assert.Equal("20% Black", printer.TonerKText);
            Assert.Equal("80% Cyan", printer.TonerCText);
            Assert.EndsWith("TonerY40.png", printer.TonerYQuantity);
            Assert.Equal("1200 Square Meters", printer.TotalRunValue);
            Assert.Equal("Color", printer.CounterAType);
            Assert.Equal("400 Square Meters", printer.CounterBValue);
            Assert.Equal("Black", printer.CounterBType);
            Assert.Equal("site plan.pdf    ( processing )    printing", printer.CurrentJob);
            var job = printer.DorrelorPendingJobs.Single();
            Assert.Equal("elevation.plt", job.PendingTitle);
            Assert.Equal("anna", job.PendingUserName);
            Assert.Equal("http://" + Found, printer.PrintNetUrl);
        }

        [Fact]
        public void TheRefreshTimerRereadsThePrintersThatAreNotBusy()
        {
            var settings = WithCustomPrinter(Custom);
            settings.RefreshInterval = 1;
            var manager = NewManager(settings);
            var idle = manager.DorrelorPrinters.Single(p => p.IPAddress == Found);
            var busy = manager.DorrelorPrinters.Single(p => p.IPAddress == Custom);
            // Marking this printer busy before the timer fires is what the test expects the timer
            // to skip: it must never raise IsRefreshing or get a LastUpdated.
            busy.BusyMessage = "Busy";
            var busyRefreshed = false;
            busy.PropertyChanged += (s, e) => busyRefreshed |= e.PropertyName == "IsRefreshing";

            // The long timeout leaves room for the timer to fire at least once before the idle
            // printer is reread.
            Pump(() => idle.LastUpdated != null && !idle.IsRefreshing, 75);

            Assert.Equal("Ready ", idle.StatusMessage);
            Assert.False(busyRefreshed);
            Assert.Null(busy.LastUpdated);
        }

        [Fact]
        public void TheHighestSetErrorBitDecidesTheMessage()
        {
            var manager = NewManager(WithCustomPrinter(Jammed));
            var printer = manager.DorrelorPrinters.Single(p => p.IPAddress == Jammed);

            manager.GetPrinterDetail(printer);
            Pump(() => printer.LastUpdated != null && printer.BusyMessage == null);

            Assert.Equal("Paper Jam ", printer.StatusMessage);
            Assert.Equal("False", printer.IsAlive);
            Assert.EndsWith("Error.png", printer.StatusIndicator);
        }

        [Fact]
        public void APrinterThatDoesNotAnswerIsMarkedDown()
        {
            var manager = NewManager();
            var printer = new DorrelorPrinter { DorrelorAgent = new LantavoDorrelorAgent { IpAddress = Silent } };

            manager.GetPrinterDetail(printer);
            Pump(() => printer.BusyMessage == null);

            Assert.Equal("False", printer.IsResponding);
            Assert.Null(printer.LastUpdated);
        }
    }
}
