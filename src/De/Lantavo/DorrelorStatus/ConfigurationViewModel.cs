/*
 * Backs the configuration panel: it holds editable copies of the settings and the list of manually
 * added printers, and writes them to the settings file when the panel closes. Opening is signalled
 * by a ConfigurationMessageObject carrying true, which copies the manager's CurrentSettings into
 * the properties. Closing saves first and then sends false, and the manager reacts to that message
 * by reading the file back. Printer validation is delegated to the shared manager, and a
 * successful result replaces the matching row with the validated printer. The manager's
 * IsValidating flag is mirrored for the view.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Database;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using De.Lantavo.Common.Localization;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace De.Lantavo.DorrelorStatus
{
    public class ConfigurationViewModel : ObservableObject
    {
        #region private members

        /// <summary>
        /// The shared manager supplies CurrentSettings, the settings file path and printer
        /// validation.
        /// </summary>
        private readonly DorrelorPrinterManager _printerManager;

        #endregion

        #region properties

        /// <summary>
        /// The <see cref="IsInConfiguration" /> property's name.
        /// </summary>
        public const string IsInConfigurationPropertyName = "IsInConfiguration";

        private bool _isInConfiguration;

        /// <summary>
        /// Sets and gets the IsInConfiguration property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool IsInConfiguration
        {
            get
            {
                return _isInConfiguration;
            }

            // This value is changed only by the message handler and by CloseConfiguration.
            private set
            {
                _isInConfiguration = value;
                RaisePropertyChanged(IsInConfigurationPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="IsValidating" /> property's name.
        /// </summary>
        public const string IsValidatingPropertyName = "IsValidating";

        private bool _isValidating;

        /// <summary>
        /// Sets and gets the IsValidating property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool IsValidating
        {
            get
            {
                return _isValidating;
            }

            // Kept in step with the manager's flag through PrinterManager_PropertyChanged.
            private set
            {
                _isValidating = value;
                RaisePropertyChanged(IsValidatingPropertyName);
            }
        }

        /// <summary>
        /// The refresh intervals offered, in minutes; 0 turns periodic refresh off in the manager.
        /// </summary>
        public ObservableCollection<int> RefreshIntervals { get; }

        /// <summary>
        /// The <see cref="UnitSystem" /> property's name.
        /// </summary>
        public const string UnitSystemPropertyName = "UnitSystem";

        /// <summary>
        /// Edits to this and the other setting properties stay local until SaveData writes them and
        /// the manager reloads the file.
        /// </summary>
        private LantavoUnitSystem _unitSystem;

        /// <summary>
        /// Sets and gets the UnitSystem property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public LantavoUnitSystem UnitSystem
        {
            get
            {
                return _unitSystem;
            }

            set
            {
                _unitSystem = value;
                RaisePropertyChanged(UnitSystemPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="DiscoveryEnabled" /> property's name.
        /// </summary>
        public const string DiscoveryEnabledPropertyName = "DiscoveryEnabled";

        private bool _discoveryEnabled;

        /// <summary>
        /// Sets and gets the DiscoveryEnabled property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool DiscoveryEnabled
        {
            get
            {
                return _discoveryEnabled;
            }

            set
            {
                _discoveryEnabled = value;
                RaisePropertyChanged(DiscoveryEnabledPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="UseWOL" /> property's name.
        /// </summary>
        public const string UseWOLPropertyName = "UseWOL";

        private bool _useWOL;

        /// <summary>
        /// Sets and gets the UseWOL property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool UseWOL
        {
            get
            {
                return _useWOL;
            }

            set
            {
                _useWOL = value;
                RaisePropertyChanged(UseWOLPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="IPv4Only" /> property's name.
        /// </summary>
        public const string IPv4OnlyPropertyName = "IPv4Only";

        private bool _iPv4Only;

        /// <summary>
        /// Sets and gets the IPv4Only property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IPv4Only
        {
            get
            {
                return _iPv4Only;
            }

            set
            {
                _iPv4Only = value;
                RaisePropertyChanged(IPv4OnlyPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="SNMPCommunity" /> property's name.
        /// </summary>
        public const string SNMPCommunityPropertyName = "SNMPCommunity";

        /// <summary>
        /// Stored exactly as typed. On close, the manager compares it with its current community
        /// and clears all printers when they differ.
        /// </summary>
        private string _snmpCommunity;

        /// <summary>
        /// Sets and gets the SNMPCommunity property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string SNMPCommunity
        {
            get
            {
                return _snmpCommunity;
            }

            set
            {
                _snmpCommunity = value;
                RaisePropertyChanged(SNMPCommunityPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="RefreshInterval" /> property's name.
        /// </summary>
        public const string RefreshIntervalPropertyName = "RefreshInterval";

        private int _refreshInterval;

        /// <summary>
        /// Sets and gets the RefreshInterval property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int RefreshInterval
        {
            get
            {
                return _refreshInterval;
            }

            set
            {
                _refreshInterval = value;
                RaisePropertyChanged(RefreshIntervalPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the Printers property.
        /// </summary>
        public ObservableCollection<DorrelorPrinter> CustomPrinters { get; }

        #endregion

        #region commands

        /// <summary>
        /// Commands are created on first access and cached in these fields, so the view always
        /// receives the same instance.
        /// </summary>
        private RelayCommand _closeConfigurationCommand;
        private RelayCommand<DorrelorPrinter> _validateCustomPrinterCommand;
        private RelayCommand<DorrelorPrinter> _deleteCustomPrinterCommand;
        private RelayCommand _addCustomPrinterCommand;
        private RelayCommand<LantavoUnitSystem> _changeUnitCommand;
        #endregion

        #region commands getter
        public RelayCommand CloseConfigurationCommand
        {
            get
            {
                return _closeConfigurationCommand ?? (_closeConfigurationCommand = new RelayCommand(
                    () =>
                    {
                        CloseConfiguration();
                    }));
            }
        }

        public RelayCommand<DorrelorPrinter> ValidateCustomPrinterCommand
        {
            get
            {
                // Validates the address entered in the row; the outcome is handled in
                // PrinterManager_ValidationFinished.
                return _validateCustomPrinterCommand ?? (_validateCustomPrinterCommand = new RelayCommand<DorrelorPrinter>(
                    x =>
                    {
                        ValidateDorrelorPrinter(x);

                    }));
            }
        }

        public RelayCommand<DorrelorPrinter> DeleteCustomPrinterCommand
        {
            get
            {
                return _deleteCustomPrinterCommand ?? (_deleteCustomPrinterCommand = new RelayCommand<DorrelorPrinter>(
                    x =>
                    {
                        DeleteCustomPrinter(x);

                    }));
            }
        }

        public RelayCommand AddCustomPrinterCommand
        {
            get
            {
                return _addCustomPrinterCommand ?? (_addCustomPrinterCommand = new RelayCommand(
                    () =>
                    {
                        AddCustomPrinter();
                    }));
            }
        }

        public RelayCommand<LantavoUnitSystem> ChangeUnitCommand
        {
            get
            {
                // Changes only the edited value. The active conversion system switches when the
                // manager handles the closing message.
                return _changeUnitCommand ?? (_changeUnitCommand = new RelayCommand<LantavoUnitSystem>((unitSystem) =>
                {
                    try
                    {
                        UnitSystem = unitSystem;
                    }
                    catch (Exception e)
                    {
                        LantavoTracer.TraceException(e);
                    }
                }));
            }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the ConfigurationViewModel class.
        /// </summary>
        public ConfigurationViewModel(DorrelorPrinterManager printerManager)
        {
            if (printerManager == null)
            {
                // Without a manager the view model cannot load, save or validate anything, so
                // construction fails early.
                throw new ArgumentNullException("printerManager");
            }

            _printerManager = printerManager;
            CustomPrinters = new ObservableCollection<DorrelorPrinter>();
            _printerManager.ValidationFinished += PrinterManager_ValidationFinished;
            _printerManager.PropertyChanged += PrinterManager_PropertyChanged;
            RefreshIntervals = new ObservableCollection<int> { 0, 1, 3, 5, 10 };
            // Registers for the open and close messages; an opening message triggers GetData.
            Messenger.Default.Register<ConfigurationMessageObject>(this, new Action<ConfigurationMessageObject>(ReceiveConfigurationMessage));
                       
            // Initial copy, because changes made before the PropertyChanged subscription are not
            // reported.
            IsValidating = _printerManager.IsValidating;
        }
        #endregion

        #region eventhandler

        private void PrinterManager_ValidationFinished(object sender, PrinterActionFinishedEventArgs e)
        {
            try
            {
                // Failed validations, and results without a printer, leave the list untouched.
                if (e.Success && e.Printer != null)
                {
                    // Finds the first row whose entry matches, ignoring case, the validated
                    // printer's entered address, its agent IP address or its agent host name. For
                    // example, a row "plotter1" matches a printer whose agent host name is
                    // "PLOTTER1".
                    // A blank row matches nothing.
                    var alreadyStored = CustomPrinters.FirstOrDefault(x =>  x.IpAddressOrHostname?.ToUpperInvariant() == e.Printer.IpAddressOrHostname.ToUpperInvariant() 
                                                                            || x.IpAddressOrHostname?.ToUpperInvariant() == e.Printer.DorrelorAgent.IpAddress.ToUpperInvariant()
                                                                            || x.IpAddressOrHostname?.ToUpperInvariant() == e.Printer.DorrelorAgent.HostName.ToUpperInvariant());

                    if (alreadyStored != null)
                    {
                        // Replacing by index swaps in the validated printer object with its
                        // detected details and raises a Replace change. If no row matches, nothing
                        // is added.
                        CustomPrinters[CustomPrinters.IndexOf(alreadyStored)] = e.Printer;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during matching, such as one raised by a printer without an agent, is
                // only traced.
                LantavoTracer.TraceException(ex);
            }
        }

        private void PrinterManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                var prop = e.PropertyName;
                // Compares against this class's constant, so it relies on the manager's property
                // also being named IsValidating.
                if (prop == IsValidatingPropertyName)
                {
                    IsValidating = _printerManager.IsValidating;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ReceiveConfigurationMessage(ConfigurationMessageObject obj)
        {
            try
            {
                IsInConfiguration = obj.IsInConfiguration;
                // Only opening reloads the fields. Unsaved edits from an earlier session are
                // replaced by the manager's CurrentSettings.
                if (IsInConfiguration)
                {
                    GetData();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Detaches the validation and property handlers and the message registration from the
        /// shared manager and messenger.
        /// </summary>
        public void Cleanup()
        {
            _printerManager.ValidationFinished -= PrinterManager_ValidationFinished;
            _printerManager.PropertyChanged -= PrinterManager_PropertyChanged;
            Messenger.Default.Unregister<ConfigurationMessageObject>(this, new Action<ConfigurationMessageObject>(ReceiveConfigurationMessage));
        }

        #endregion

        #region private methods

        /// <summary>
        /// Builds a fresh settings object from the edited properties and writes it to the manager's
        /// settings file. The manager's CurrentSettings are not touched here; they change only when
        /// the manager rereads the file after the closing message.
        /// </summary>
        public void SaveData()
        {
            var settings = new DorrelorStatusSetting
            {
                IPv4Only = IPv4Only,
                UseWOL = UseWOL,
                DiscoveryEnabled = DiscoveryEnabled,
                SNMPCommunity = SNMPCommunity,
                RefreshInterval = RefreshInterval,                               
                UnitSystem = UnitSystem
            };

            // Rows with no address, such as a blank row that was added and never filled in, are
            // dropped. Each kept row stores just its address and model.
            foreach (var el in CustomPrinters.Where(x => !string.IsNullOrEmpty(x.IpAddressOrHostname)))
            {
                settings.CustomPrinters.Add(new CustomPrinter()
                {
                    IPAddressOrHostname = el.IpAddressOrHostname,
                    Model = el.PrinterModel                    
                });                
            }

            try
            {
                // A failed write is only traced, so the manager's later reload reads whatever the
                // file held before.
                LantavoXmlManager.SerializeInto<DorrelorStatusSetting>(_printerManager.SettingFilePath, settings);               
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }
        }

        public void GetData()
        {
            IPv4Only = _printerManager.CurrentSettings.IPv4Only;
            UseWOL = _printerManager.CurrentSettings.UseWOL;
            DiscoveryEnabled = _printerManager.CurrentSettings.DiscoveryEnabled;
            SNMPCommunity = _printerManager.CurrentSettings.SNMPCommunity;
            RefreshInterval = _printerManager.CurrentSettings.RefreshInterval;
            UnitSystem = _printerManager.CurrentSettings.UnitSystem;

            // Rows are rebuilt as new DorrelorPrinter objects carrying only address and model, so
            // details from earlier validations are not kept.
            CustomPrinters.Clear();

            foreach (CustomPrinter el in _printerManager.CurrentSettings.CustomPrinters)
            {
                var printer = new DorrelorPrinter
                {
                    IpAddressOrHostname = el.IPAddressOrHostname,
                    PrinterModel = el.Model
                };
               
                CustomPrinters.Add(printer);
            }
        }

        private void DeleteCustomPrinter(DorrelorPrinter printer)
        {
            // Removes the row by reference. The settings file changes only when the panel closes
            // and SaveData runs.
            CustomPrinters.Remove(printer);
        }

        private void AddCustomPrinter()
        {
            // Adds an empty row for the user to fill in; it is skipped on save if its address
            // stays empty.
            CustomPrinters.Add(new DorrelorPrinter());
        }

        /// <summary>
        /// Close the configuration panel and save all data to file system
        /// </summary>
        private void CloseConfiguration()
        {
            // Saving must come before the message, because the manager handles the false message
            // by deserializing this file.
            SaveData();
            IsInConfiguration = false;
            // The messenger also delivers this message to this instance's
            // ReceiveConfigurationMessage, which sets the flag to false again and does not reload
            // data.
            Messenger.Default.Send<ConfigurationMessageObject>(new ConfigurationMessageObject(false));
        }

        public void ValidateDorrelorPrinter(DorrelorPrinter printer)
        {
            // Validation is requested by the entered address only. The row itself is updated in
            // PrinterManager_ValidationFinished when the manager reports success.
            _printerManager.ValidatePrinter(printer.IpAddressOrHostname);
        }

        #endregion
    }
}
