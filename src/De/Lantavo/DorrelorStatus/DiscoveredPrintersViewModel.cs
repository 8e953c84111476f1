/*
 * Maintains the printer list shown in the window and keeps each printer's status current by
 * reading it over SNMP on background workers. At startup a discovery worker gathers agents from a
 * network search, when discovery is enabled, plus up to ten manually entered printers held in
 * settings slots. On completion, PopulateAvailablePrinters turns those agents into DorrelorPrinter
 * entries and starts the refresh timer. The detail command and each timer tick go through
 * GetDorrelorPrinterDetail, which starts a details worker; a shared lock serializes the workers, and
 * PopulatePrinterDetails maps each result onto the printer's display properties. Manual addresses
 * pass through a validation worker before they fill their slot. Opening the configuration stops
 * the timer; closing it saves settings, can rebuild the list, and restarts the timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Controls;
using System.Windows.Threading;
using De.Lantavo.BroadcastSearch;
using De.Lantavo.DorrelorStatus.Properties;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using talvolio;
using static System.String;

namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    /// Model for a collection of all “Discovered Printers.”
    /// </summary>
    public class DiscoveredPrintersViewModel : ObservableObject
    {
        /// <summary>
        /// Agents collected by RefreshPrinters on the discovery worker thread and read by
        /// PopulateAvailablePrinters once that worker completes. Discovered agents come first, then
        /// custom slots 1 to 10 in order. That order decides the DorrelorPrinters index each entry lands
        /// at.
        /// </summary>
        private List<LantavoDorrelorAgent> _dorrelorAgents;
        /// <summary>
        /// Prefix of every image path built in this class. Names are appended directly, e.g.
        /// "TonerK" + 45 + ".png" gives "/DORRELOR Status;component/Images/TonerK45.png".
        /// </summary>
        private const string _imagepath = "/DORRELOR Status;component/Images/";
        /// <summary>
        /// Static, so the lock in _detailsBgWorker_DoWork serializes details reads across every
        /// instance of this view model. Several workers started by one timer tick wait on it and
        /// then run one after another.
        /// </summary>
        private static object _lockObject = new object();
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher thread, so _refreshTimer_Tick can walk
        /// DorrelorPrinters and start workers without marshalling. The timer stays stopped until
        /// PopulateAvailablePrinters or CloseConfiguration starts it with a nonzero
        /// RefreshInterval.
        /// </summary>
        private DispatcherTimer _refreshTimer = new DispatcherTimer();

        /// <summary>
        /// Set to true by RefreshList and reset by CloseConfiguration, which then empties both
        /// lists and reruns discovery. Static, so one flag is shared by all instances.
        /// </summary>
        private static bool _snmpCommunityChanged = false;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DiscoveredPrintersViewModel" /> class.
        /// </summary>
        public DiscoveredPrintersViewModel()
        {
            // The collections are created before the worker starts, because the discovery
            // completion handler adds to DorrelorPrinters and the details completion handler adds to
            // SelectedDorrelorPrinters.
            DorrelorPrinters = new ObservableCollection<DorrelorPrinter>();
            SelectedDorrelorPrinters = new ObservableCollection<DorrelorPrinter>();
            _dorrelorAgents = new List<LantavoDorrelorAgent>();

            //Fire up a background worker to populate printer list
            _discoveryBgWorker = new BackgroundWorker();
            // The handlers are attached before RunWorkerAsync, so the completion handler always
            // runs after DoWork. The worker runs even when discovery is disabled, because
            // RefreshPrinters still collects the custom printers; only the "Busy" message depends
            // on the setting.
            _discoveryBgWorker.DoWork += _discoveryBgWorker_DoWork;
            _discoveryBgWorker.RunWorkerCompleted += _discoveryBgWorker_RunWorkerCompleted;
            if (Settings.Default.DiscoveryEnabled)
                DiscoveryMessage = "Busy";
            // CloseConfiguration reuses this same worker object later. RunWorkerAsync throws
            // InvalidOperationException while the worker is still busy, so a rerun requires this
            // first discovery to have completed.
            _discoveryBgWorker.RunWorkerAsync();
        }

        #region Fields

        private String _discoveryMessage;
        private String _configurationMessage;
        private String _validationMessage;
        private String _expandMessage;
        private ObservableCollection<DorrelorPrinter> _dorrelorPrinters;
        private ObservableCollection<DorrelorPrinter> _selectedDorrelorPrinters;
        private ObservableCollection<DorrelorPendingJob> _dorrelorPendingJob;
        private RelayCommand<DorrelorPrinter> _getKprinterDetailCommand;
        private RelayCommand<object> _configurationCommand;
        private RelayCommand<object> _closeConfigurationCommand;
        private RelayCommand<object> _validateCustomPrinterCommand;
        private RelayCommand<object> _deleteCustomPrinterCommand;
        private RelayCommand<object> _filterv6Printers;
        private RelayCommand<object> _changeUnits;
        private RelayCommand<object> _launchPrintNet;
        private RelayCommand _refreshPrinterList;

        /// <summary>
        /// _discoveryBgWorker is created once. _detailsBgWorker and _validationBgWorker get a new
        /// instance on every request, so these two fields refer only to the most recently started
        /// worker.
        /// </summary>
        private BackgroundWorker _discoveryBgWorker;
        private BackgroundWorker _detailsBgWorker;
        private BackgroundWorker _validationBgWorker;

        #endregion

        #region Properties

        /// <summary>
        /// The message properties act as view-state switches. Each holds either null or one fixed
        /// word ("Busy", "Configuration", "Validating" or "Expand"), and every set raises
        /// PropertyChanged with the literal property name, even when the value does not change.
        /// </summary>
        public String DiscoveryMessage
        {
            get { return _discoveryMessage; }
            private set
            {
                _discoveryMessage = value;
                RaisePropertyChanged("DiscoveryMessage");
            }
        }

        public String ConfigurationMessage
        {
            get { return _configurationMessage; }
            private set
            {
                _configurationMessage = value;
                RaisePropertyChanged("ConfigurationMessage");
            }
        }

        public String ValidationMessage
        {
            get { return _validationMessage; }
            private set
            {
                _validationMessage = value;
                RaisePropertyChanged("ValidationMessage");
            }
        }


        public String ExpandMessage
        {
            get { return _expandMessage; }
            private set
            {
                _expandMessage = value;
                RaisePropertyChanged("ExpandMessage");
            }
        }


        /// <summary>
        ///     Gets the dorrelor printers.
        /// </summary>
        /// <value>
        ///     The dorrelor printers.
        /// </value>
        public ObservableCollection<DorrelorPrinter> DorrelorPrinters
        {
            get { return _dorrelorPrinters; }
            private set
            {
                _dorrelorPrinters = value;
                RaisePropertyChanged("DorrelorPrinters");
            }
        }


        /// <summary>
        ///     Gets the selected dorrelor printers.
        /// </summary>
        /// <value>
        ///     The selected dorrelor printers.
        /// </value>
        public ObservableCollection<DorrelorPrinter> SelectedDorrelorPrinters
        {
            get { return _selectedDorrelorPrinters; }
            private set
            {
                _selectedDorrelorPrinters = value;
                RaisePropertyChanged("SelectedDorrelorPrinters");
            }
        }

        public ObservableCollection<DorrelorPendingJob> DorrelorPendingJobs
        {
            get { return _dorrelorPendingJob; }
            private set
            {
                _dorrelorPendingJob = value;
                RaisePropertyChanged("DorrelorPendingJobs");
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first access and cached in its backing field by the
        /// null-coalescing assignment, so every binding gets the same instance. No command supplies
        /// a CanExecute delegate, so MVVM Light reports all of them as always executable.
        /// </summary>
        public RelayCommand<DorrelorPrinter> GetKPrinterDetailCommand => _getKprinterDetailCommand ?? (
            _getKprinterDetailCommand = new RelayCommand<DorrelorPrinter>(
                                            GetDorrelorPrinterDetail));


        public RelayCommand<object> ConfigurationCommand => _configurationCommand ?? (
            _configurationCommand = new RelayCommand<object>(
                                        OpenConfiguration));

        public RelayCommand<object> CloseConfigurationCommand => _closeConfigurationCommand ?? (
            _closeConfigurationCommand = new RelayCommand<object>(CloseConfiguration));

        public RelayCommand<object> ValidateCustomPrinterCommand => _validateCustomPrinterCommand ?? (
            _validateCustomPrinterCommand = new RelayCommand<object>(ValidateDorrelorPrinter));


        public RelayCommand<object> DeleteCustomPrinterCommand => _deleteCustomPrinterCommand ?? (
            _deleteCustomPrinterCommand = new RelayCommand<object>(
                                              DeleteCustomPrinter));

        /// <summary>
        /// The bound command parameter goes straight to FilterPrinters, which casts it to bool.
        /// </summary>
        public RelayCommand<object> Filterv6Printers => _filterv6Printers ?? (
            _filterv6Printers = new RelayCommand<object>(FilterPrinters));

        public RelayCommand<object> ChangeUnits => _changeUnits ?? (
            _changeUnits = new RelayCommand<object>(UnitChange));

        /// <summary>
        ///     Gets the command to open PrintNet in browser
        /// </summary>
        /// <value>
        ///     The launch print net.
        /// </value>
        public RelayCommand<object> LaunchPrintNet => _launchPrintNet ?? (
            _launchPrintNet = new RelayCommand<object>(OpenBrowser));


        /// <summary>
        ///     Gets the command to refresh the list
        /// </summary>
        /// <value>
        ///     The refresh printer list.
        /// </value>
        public RelayCommand RefreshPrinterList => _refreshPrinterList ?? (
            _refreshPrinterList = new RelayCommand(RefreshList));

        #endregion

        #region Methods

        /// <summary>
        ///     Handles the DoWork event of the _discoveryBgWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
        private void _discoveryBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. RefreshPrinters blocks until the network search finishes,
            // which keeps that wait off the UI thread.
            RefreshPrinters();
        }

        /// <summary>
        ///     Handles the RunWorkerCompleted event of the _discoveryBgWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs" /> instance containing the event data.</param>
        private void _discoveryBgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Builds the printer entries from the gathered agents, then clears DiscoveryMessage to
            // end the busy state set by the constructor or by CloseConfiguration.
            PopulateAvailablePrinters();
            DiscoveryMessage = null;
        }

        /// <summary>
        ///     Handles the DoWork event of the _detailsBgWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
        private void _detailsBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //Prevent more than one instance of reading the details of the DORRELOR printer
            lock (_lockObject)
            {
                // Both info objects start as null and ReadOnce fills them through ref.
                drarezoStatusInfo dorrelorStatusInfo = null;
                drarezoPendingJobInfo pendingJobInfo = null;
                var printer = (DorrelorPrinter) e.Argument;
                // The printer passes through as the result so the completion handler knows which
                // printer finished. The _detailsBgWorker field may already point to a newer worker
                // by then.
                e.Result = e.Argument;
                //Need to check if this has already been populated if it has skip this part Issue #98
                if (printer.LastUpdated == null)
                {
                    // This version read runs only while LastUpdated is null.
                    // PopulatePrinterDetails sets LastUpdated at its end, so version and serial
                    // data are read once per printer object and skipped on every later refresh.
                    // Any exception here, including one caused by a null version object, is
                    // swallowed and leaves the version fields as they were.
                    try
                    {
                        drarezoVersionInfo version = null;
                        DrarezoPrinterInfo.ReadOnce(printer.DorrelorAgent, ref version, Settings.Default.SNMPCommunity);
                        if (version.VersionInfos != null)
                            foreach (var item in version.VersionInfos)
                            {
                                // Only these four display names are copied; entries with other
                                // names are ignored. The validation and discovery paths use the
                                // same name-to-property mapping.
                                switch (item.DisplayName)
                                {
                                    case "SoftwareVersion":

                                        printer.SoftwareVersion = item.Version;
                                        break;

                                    case "SerialNumber":
                                        printer.SerialNumber = item.Version;
                                        break;

                                    case "PrinterFirmwareVersion":
                                        printer.FirmwareVersion = item.Version;
                                        break;

                                    case "ScannerFirmwareVersion":
                                        printer.ScannerVersion = item.Version;
                                        break;
                                }
                            }
                    }
                    catch
                    {
                        // ignored
                    }
                }


                // Like the version read, a failure here is swallowed, so the completion handler
                // still gets the printer and clears its busy state.
                try
                {
                    DrarezoPrinterInfo.ReadOnce(printer.DorrelorAgent, ref dorrelorStatusInfo, Settings.Default.SNMPCommunity);
                    DrarezoPrinterInfo.ReadOnce(printer.DorrelorAgent, ref pendingJobInfo, Settings.Default.SNMPCommunity);

                    // Runs on the worker thread while the lock is still held, so property-change
                    // notifications for this printer are raised from that thread.
                    PopulatePrinterDetails(printer, dorrelorStatusInfo, pendingJobInfo);
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        ///     Handles the RunWorkerCompleted event of the _detailsBgWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs" /> instance containing the event data.</param>
        private void _detailsBgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // DoWork swallows a failed read, so e.Result always holds the printer.
            try
            {
                var printer = (DorrelorPrinter) e.Result;

                //this needs to be checked b/c if the selected printer changed while the background working is running 
                // it will cause an exception
                if (SelectedDorrelorPrinters.Count > 0)
                {
                    // Taken together, the three checks replace the selection with this printer in
                    // every case but one. The exception is a timer refresh (IsRefreshing true) of
                    // a printer that is not the selected one. Example: a tick refreshes B while A
                    // is shown; no check matches and A stays selected. Clearing and re-adding even
                    // the same printer raises collection notifications, so the detail view rebinds
                    // to the freshly filled properties.
                    if (!printer.IsRefreshing & !(printer == SelectedDorrelorPrinters[0]))
                    {
                        SelectedDorrelorPrinters.Clear();
                        SelectedDorrelorPrinters.Add(printer);
                    }
                    if (printer.IsRefreshing & (printer == SelectedDorrelorPrinters[0]))
                    {
                        SelectedDorrelorPrinters.Clear();
                        SelectedDorrelorPrinters.Add(printer);
                    }
                    if (!printer.IsRefreshing & (printer == SelectedDorrelorPrinters[0]))
                    {
                        SelectedDorrelorPrinters.Clear();
                        SelectedDorrelorPrinters.Add(printer);
                    }
                    // The flags are reset only after the selection is updated. From that point the
                    // printer is eligible for the next timer tick.
                    printer.IsRefreshing = false;
                    printer.BusyMessage = null;
                }
                else
                {
                    // With nothing selected, a user-requested read (IsRefreshing false) becomes
                    // the selection, while a timer refresh selects nothing.
                    if ((SelectedDorrelorPrinters.Count == 0) & !printer.IsRefreshing)
                        SelectedDorrelorPrinters.Add(printer);
                    printer.BusyMessage = null;
                    printer.IsRefreshing = false;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        ///     Handles the DoWork event of the _validationBgWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
        private void _validationBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is the two-item list built in ValidateDorrelorPrinter. Index 0 holds the
            // typed address; index 1 holds the TextBox name, which identifies the settings slot.
            var tsList = (List<string>) e.Argument;
            // A null agent means nothing answered at that address. The result is then 0, and the
            // completion handler adds nothing.
            var agent = LantavoAddressGetter.ManualAgent(tsList[0], Settings.Default.SNMPCommunity);
            if (agent != null)
                try
                {
                    drarezoVersionInfo version = null;
                    DrarezoPrinterInfo.ReadOnce(agent, ref version, Settings.Default.SNMPCommunity);

                    // Image names drop the first four characters of the model; e.g. model "DORRELOR
                    // 7170K" gives "7170K.png" and "7170KD.png". A model shorter than four
                    // characters throws here, which the catch turns into result 0. ScannerVersion
                    // starts as "N/A" and changes only when the version data has a scanner entry.
                    DorrelorPrinter printer = new DorrelorPrinter
                    {
                        PrinterTitle = agent.DisplayName,
                        IPAddress = agent.IpAddress,
                        MACAddress = agent.GetMacAddress(),
                        ImageSource = _imagepath + agent.Model.Substring(4) + ".png",
                        BigImageSource = _imagepath + agent.Model.Substring(4) + "D.png",
                        DorrelorAgent = agent,
                        ScannerVersion = "N/A",
                    };
                    if (version.VersionInfos != null)
                        foreach (var item in version.VersionInfos)
                        {
                            switch (item.DisplayName)
                            {
                                case "SoftwareVersion":

                                    printer.SoftwareVersion = item.Version;
                                    break;

                                case "SerialNumber":
                                    printer.SerialNumber = item.Version;
                                    break;

                                case "PrinterFirmwareVersion":
                                    printer.FirmwareVersion = item.Version;
                                    break;

                                case "ScannerFirmwareVersion":
                                    printer.ScannerVersion = item.Version;
                                    break;
                            }
                        }
                    // The TextBox name picks which of the ten slots receives the printer. e.Result
                    // carries the slot number, 1 to 10, to the completion handler.
                    switch (tsList[1])
                    {
                        case "CustomPrinter1":
                            Settings.Default.CustomPrinter1 = printer;
                            e.Result = 1;
                            break;

                        case "CustomPrinter2":
                            Settings.Default.CustomPrinter2 = printer;
                            e.Result = 2;
                            break;

                        case "CustomPrinter3":
                            Settings.Default.CustomPrinter3 = printer;
                            e.Result = 3;
                            break;

                        case "CustomPrinter4":
                            Settings.Default.CustomPrinter4 = printer;
                            e.Result = 4;
                            break;

                        case "CustomPrinter5":
                            Settings.Default.CustomPrinter5 = printer;
                            e.Result = 5;
                            break;

                        case "CustomPrinter6":
                            Settings.Default.CustomPrinter6 = printer;
                            e.Result = 6;
                            break;

                        case "CustomPrinter7":
                            Settings.Default.CustomPrinter7 = printer;
                            e.Result = 7;
                            break;

                        case "CustomPrinter8":
                            Settings.Default.CustomPrinter8 = printer;
                            e.Result = 8;
                            break;

                        case "CustomPrinter9":
                            Settings.Default.CustomPrinter9 = printer;
                            e.Result = 9;
                            break;

                        case "CustomPrinter10":
                            Settings.Default.CustomPrinter10 = printer;
                            e.Result = 10;
                            break;
                    }
                }
                catch
                {
                    // Any failure while reading version data or building the printer reports 0,
                    // which leaves every slot untouched.
                    e.Result = 0;
                }
            else
                e.Result = 0;
        }

        /// <summary>
        ///     Handles the RunWorkerCompleted event of the _validationBgWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs" /> instance containing the event data.</param>
        private void _validationBgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((int) e.Result != 0)
            {
                switch ((int) e.Result)
                {
                    case 1:
                        foreach (DorrelorPrinter pr in DorrelorPrinters)
                        {
                            if (Settings.Default.CustomPrinter1 != null && pr.IPAddress == Settings.Default.CustomPrinter1.IPAddress)
                            {
                                ValidationMessage = null;
                                Settings.Default.CustomPrinter1 = null; // remove from settings
                                // The break leaves the loop at the first match, before any further
                                // enumeration.
                                break;
                            }
                        }
                        if ((DorrelorPrinters.Count == 0) | (ValidationMessage != null))
                            DorrelorPrinters.Add(Settings.Default.CustomPrinter1);
                        break;

                    case 2:
                        foreach (DorrelorPrinter pr in DorrelorPrinters)
                        {
                            if (Settings.Default.CustomPrinter2 != null && pr.IPAddress == Settings.Default.CustomPrinter2.IPAddress)
                            {
                                ValidationMessage = null;
                                Settings.Default.CustomPrinter2 = null; // remove from settings
                                break;
                            }
                        }
                        if ((DorrelorPrinters.Count == 0) | (ValidationMessage != null))
                            DorrelorPrinters.Add(Settings.Default.CustomPrinter2);
                        break;

                    case 3:
                        foreach (DorrelorPrinter pr in DorrelorPrinters)
                        {
                            if (Settings.Default.CustomPrinter3 != null && pr.IPAddress == Settings.Default.CustomPrinter3.IPAddress)
                            {
                                ValidationMessage = null;
                                Settings.Default.CustomPrinter3 = null; // remove from settings
                                break;
                            }
                        }
                        if ((DorrelorPrinters.Count == 0) | (ValidationMessage != null))
                            DorrelorPrinters.Add(Settings.Default.CustomPrinter3);
                        break;

                    case 4:
                        foreach (DorrelorPrinter pr in DorrelorPrinters)
                        {
                            if (Settings.Default.CustomPrinter4 != null && pr.IPAddress == Settings.Default.CustomPrinter4.IPAddress)
                            {
                                ValidationMessage = null;
                                Settings.Default.CustomPrinter4 = null; // remove from settings
                                break;
                            }
                        }
                        if ((DorrelorPrinters.Count == 0) | (ValidationMessage != null))
                            DorrelorPrinters.Add(Settings.Default.CustomPrinter4);
                        break;


                    case 5:
                        foreach (DorrelorPrinter pr in DorrelorPrinters)
                        {
                            if (Settings.Default.CustomPrinter5 != null && pr.IPAddress == Settings.Default.CustomPrinter5.IPAddress)
                            {
                                ValidationMessage = null;
                                Settings.Default.CustomPrinter5 = null; // remove from settings
                                break;
                            }
                        }
                        if ((DorrelorPrinters.Count == 0) | (ValidationMessage != null))
                            DorrelorPrinters.Add(Settings.Default.CustomPrinter5);
                        break;

                    case 6:
                        foreach (DorrelorPrinter pr in DorrelorPrinters)
                        {
                            if (Settings.Default.CustomPrinter6 != null && pr.IPAddress == Settings.Default.CustomPrinter6.IPAddress)
                            {
                                ValidationMessage = null;
                                Settings.Default.CustomPrinter6 = null; // remove from settings
                                break;
                            }
                        }
                        if ((DorrelorPrinters.Count == 0) | (ValidationMessage != null))
                            DorrelorPrinters.Add(Settings.Default.CustomPrinter6);
                        break;

                    case 7:
                        foreach (DorrelorPrinter pr in DorrelorPrinters)
                        {
                            if (Settings.Default.CustomPrinter7 != null && pr.IPAddress == Settings.Default.CustomPrinter7.IPAddress)
                            {
                                ValidationMessage = null;
                                Settings.Default.CustomPrinter7 = null; // remove from settings
                                break;
                            }
                        }
                        if ((DorrelorPrinters.Count == 0) | (ValidationMessage != null))
                            DorrelorPrinters.Add(Settings.Default.CustomPrinter7);
                        break;

                    case 8:
                        foreach (DorrelorPrinter pr in DorrelorPrinters)
                        {
                            if (Settings.Default.CustomPrinter8 != null && pr.IPAddress == Settings.Default.CustomPrinter8.IPAddress)
                            {
                                ValidationMessage = null;
                                Settings.Default.CustomPrinter8 = null; // remove from settings
                                break;
                            }
                        }
                        if ((DorrelorPrinters.Count == 0) | (ValidationMessage != null))
                            DorrelorPrinters.Add(Settings.Default.CustomPrinter8);
                        break;

                    case 9:
                        foreach (DorrelorPrinter pr in DorrelorPrinters)
                        {
                            if (Settings.Default.CustomPrinter9 != null && pr.IPAddress == Settings.Default.CustomPrinter9.IPAddress)
                            {
                                ValidationMessage = null;
                                Settings.Default.CustomPrinter9 = null; // remove from settings
                                break;
                            }
                        }
                        if ((DorrelorPrinters.Count == 0) | (ValidationMessage != null))
                            DorrelorPrinters.Add(Settings.Default.CustomPrinter9);
                        break;

                    case 10:
                        foreach (DorrelorPrinter pr in DorrelorPrinters)
                        {
                            if (Settings.Default.CustomPrinter10 != null && pr.IPAddress == Settings.Default.CustomPrinter10.IPAddress)
                            {
                                ValidationMessage = null;
                                Settings.Default.CustomPrinter10 = null; // remove from settings
                                break;
                            }
                        }
                        if ((DorrelorPrinters.Count == 0) | (ValidationMessage != null))
                            DorrelorPrinters.Add(Settings.Default.CustomPrinter10);
                        break;
                }
            }
            // Cleared in every case, including result 0, so the validating indicator always ends
            // when the worker finishes.
            ValidationMessage = null;
        }


        /// <summary>
        /// Printers whose BusyMessage is still set already have a read running or waiting on the
        /// lock, so a tick skips them and never starts a second read for one printer. IsRefreshing
        /// marks the request as timer-driven, which tells the completion handler not to move the
        /// selection to other printers.
        /// </summary>
        private void _refreshTimer_Tick(object sender, EventArgs e)
        {
            foreach (DorrelorPrinter printer in DorrelorPrinters)
                if (printer.BusyMessage == null)
                {
                    printer.IsRefreshing = true;
                    GetDorrelorPrinterDetail(printer);
                }
        }

        /// <summary>
        ///     Gets the DORRELOR printer detail.
        /// </summary>
        /// <param name="printer">The printer.</param>
        private void GetDorrelorPrinterDetail(DorrelorPrinter printer)
        {
            // BusyMessage is set first, so the timer skips this printer until one of the
            // completion paths clears it. The address is copied from the agent on every call.
            printer.BusyMessage = "Busy";
            printer.IPAddress = printer.DorrelorAgent.IpAddress;
            // A wake-on-LAN packet is sent only when the setting is on and a MAC is known.
            // Discovered printers get their MAC from the first successful status read in
            // PopulatePrinterDetails. Printers added through validation get theirs from the agent.
            if (Settings.Default.UseWOL & (printer.MACAddress != null))
                Wol.SendWakeOnLan(printer.MACAddress);
            // If the liveness check fails, no worker starts and the printer is marked down at
            // once. IsRefreshing and BusyMessage are cleared here, so the next tick tries it
            // again.
            if (Wol.IsAlive(printer.IPAddress))
            {
                // A new worker is created per call; concurrent workers are serialized by the lock
                // in DoWork. IsAlive and IsResponding are reset to null while the read is pending.
                _detailsBgWorker = new BackgroundWorker();
                printer.IsAlive = null;
                printer.IsResponding = null;
                _detailsBgWorker.DoWork += _detailsBgWorker_DoWork;
                _detailsBgWorker.RunWorkerCompleted += _detailsBgWorker_RunWorkerCompleted;
                _detailsBgWorker.RunWorkerAsync(printer);
            }
            else
            {
                printer.IsResponding = "False";
                printer.IsAlive = "False";
                printer.IsRefreshing = false;
                printer.BusyMessage = null;
            }
        }

        /// <summary>
        /// The parameter is the TextBox itself. Its Name, "CustomPrinter1" to "CustomPrinter10",
        /// selects the settings slot, and its Text is the address. Empty text deletes that slot's
        /// printer instead of validating it.
        /// </summary>
        public void ValidateDorrelorPrinter(object x)
        {
            var t = (TextBox) x;
            bool isDuplicate = false; //init a boolean to track duplicates
            var ipAddress = t.Text;
            if (IsNullOrEmpty(t.Text))
                DeleteCustomPrinter(x);
            else

            {
                //Check for duplicates
                foreach (var item in DorrelorPrinters)
                    if (item.IPAddress == ipAddress)
                    {
                        isDuplicate = true;
                        break;
                    }

                // An address already in the list, whether discovered or custom, is not added
                // again. Its slot is cleared instead, and the existing list entry stays. The
                // comparison is exact string equality, so the same address written differently
                // does not count as a duplicate.
                if (!isDuplicate)
                {
                    // IPAddress.TryParse accepts both IPv4 and IPv6 text. A rejected entry is
                    // erased from the box and no message is shown.
                    if (IPAddress.TryParse(ipAddress, out IPAddress o)) // test for valid ip address
                    {
                        _validationBgWorker = new BackgroundWorker();
                        ValidationMessage = "Validating";
                        _validationBgWorker.DoWork += _validationBgWorker_DoWork;
                        _validationBgWorker.RunWorkerCompleted += _validationBgWorker_RunWorkerCompleted;
                        // ValidationMessage is set before the worker starts because the completion
                        // handler reads it as the "no match found" marker.
                        _validationBgWorker.RunWorkerAsync(new List<string> {ipAddress, t.Name});
                    }
                    else
                    {
                        t.Text = null;
                    }
                }
                else
                {
                    switch (t.Name)
                    {
                        case "CustomPrinter1":
                            Settings.Default.CustomPrinter1 = null;
                            break;

                        case "CustomPrinter2":
                            Settings.Default.CustomPrinter2 = null;
                            break;

                        case "CustomPrinter3":
                            Settings.Default.CustomPrinter3 = null;
                            break;

                        case "CustomPrinter4":
                            Settings.Default.CustomPrinter4 = null;
                            break;

                        case "CustomPrinter5":
                            Settings.Default.CustomPrinter5 = null;
                            break;

                        case "CustomPrinter6":
                            Settings.Default.CustomPrinter6 = null;
                            break;

                        case "CustomPrinter7":
                            Settings.Default.CustomPrinter7 = null;
                            break;

                        case "CustomPrinter8":
                            Settings.Default.CustomPrinter8 = null;
                            break;

                        case "CustomPrinter9":
                            Settings.Default.CustomPrinter9 = null;
                            break;

                        case "CustomPrinter10":
                            Settings.Default.CustomPrinter10 = null;
                            break;
                    }
                }
            }
        }



        /// <summary>
        ///     Refreshes the printers.
        /// </summary>
        private void RefreshPrinters()
        {
            // The list is rebuilt on every run, so custom printers are not listed twice.
            _dorrelorAgents.Clear();
            // if discovery is enabled, search the subnet for all agents
            if (Settings.Default.DiscoveryEnabled)
            {
                // Reading .Result blocks this worker thread until the search finishes, and a failed
                // search surfaces as an AggregateException.
                _dorrelorAgents.AddRange(LantavoAddressGetter.FindAgentsAsync(Settings.Default.SNMPCommunity).Result);
            }
            //deal with the custom ones, even if discovery is not enabled
            if (Settings.Default.CustomPrinter1 != null)
                _dorrelorAgents.Add(Settings.Default.CustomPrinter1.DorrelorAgent);
            // Slots are appended in order 1 to 10 after the discovered agents. An address found by
            // discovery that is also stored in a slot appears twice in _dorrelorAgents.
            if (Settings.Default.CustomPrinter2 != null)
                _dorrelorAgents.Add(Settings.Default.CustomPrinter2.DorrelorAgent);
            if (Settings.Default.CustomPrinter3 != null)
                _dorrelorAgents.Add(Settings.Default.CustomPrinter3.DorrelorAgent);
            if (Settings.Default.CustomPrinter4 != null)
                _dorrelorAgents.Add(Settings.Default.CustomPrinter4.DorrelorAgent);
            if (Settings.Default.CustomPrinter5 != null)
                _dorrelorAgents.Add(Settings.Default.CustomPrinter5.DorrelorAgent);
            if (Settings.Default.CustomPrinter6 != null)
                _dorrelorAgents.Add(Settings.Default.CustomPrinter6.DorrelorAgent);
            if (Settings.Default.CustomPrinter7 != null)
                _dorrelorAgents.Add(Settings.Default.CustomPrinter7.DorrelorAgent);
            if (Settings.Default.CustomPrinter8 != null)
                _dorrelorAgents.Add(Settings.Default.CustomPrinter8.DorrelorAgent);
            if (Settings.Default.CustomPrinter9 != null)
                _dorrelorAgents.Add(Settings.Default.CustomPrinter9.DorrelorAgent);
            if (Settings.Default.CustomPrinter10 != null)
                _dorrelorAgents.Add(Settings.Default.CustomPrinter10.DorrelorAgent);
        }


        /// <summary>
        /// Stops the timer so no refresh runs while settings are being edited; CloseConfiguration
        /// starts it again. Setting ConfigurationMessage switches the view to the configuration
        /// panel.
        /// </summary>
        private void OpenConfiguration(object x)
        {
            if (_refreshTimer.IsEnabled)
                _refreshTimer.Stop();
            ConfigurationMessage = "Configuration";
        }


        private void CloseConfiguration(object x)
        {
            // Settings are saved first, including slot changes made by validation and deletion
            // while the panel was open.
            Settings.Default.Save();
            ConfigurationMessage = null;

            //if the SNMP community string has changed then we have to redue the discovery
            if (_snmpCommunityChanged)
            {
                // The flag is reset before the rebuild. Both lists are emptied, which
                // PopulateAvailablePrinters relies on because it indexes DorrelorPrinters from 0.
                // The worker reruns even when discovery is disabled, to list the custom printers
                // again; only the "Busy" message depends on the setting.
                _snmpCommunityChanged = false;
                DorrelorPrinters.Clear();
                SelectedDorrelorPrinters.Clear();
                if (Settings.Default.DiscoveryEnabled)
                    DiscoveryMessage = "Busy";
                _discoveryBgWorker.RunWorkerAsync();
            }


            // The interval is in minutes, e.g. a setting of 5 refreshes every five minutes.
            // Removing the handler before adding it keeps exactly one subscription, however often
            // this runs. An interval of 0 leaves the timer stopped.
            if (Settings.Default.RefreshInterval != 0)
            {
                _refreshTimer.Interval = TimeSpan.FromMinutes(Settings.Default.RefreshInterval);
                _refreshTimer.Tick -= _refreshTimer_Tick;
                _refreshTimer.Tick += _refreshTimer_Tick;
                _refreshTimer.Start();
            }
        }


        private void FilterPrinters(object x)
        {
            foreach (var printer in DorrelorPrinters)
            {
                // IsFiltered becomes "True" only for IPv6 agents while x is true, since
                // bool.ToString gives "True". Every other printer gets "False", so unchecking
                // clears the filter on all of them.
                if (IPAddress.Parse(printer.DorrelorAgent.IpAddress).AddressFamily == AddressFamily.InterNetworkV6 & (bool) x)
                    printer.IsFiltered = x.ToString();
                else
                    printer.IsFiltered = "False";
                // A printer that is now filtered and is the only selection gets deselected, so the
                // detail view does not keep showing a hidden printer.
                if ((SelectedDorrelorPrinters.Count == 1) && (SelectedDorrelorPrinters[0] == printer) && (printer.IsFiltered == "True"))
                    SelectedDorrelorPrinters.Clear();
            }
        }


        private void DeleteCustomPrinter(object x)
        {
            var t = (TextBox) x;
            // Removes the first listed printer whose address equals the box text, and deselects it
            // if it is shown. The break exits right after Remove, because changing an
            // ObservableCollection during foreach throws on the next iteration.
            foreach (DorrelorPrinter printer in DorrelorPrinters)
                if (printer.IPAddress == t.Text)
                {
                    DorrelorPrinters.Remove(printer);
                    if (SelectedDorrelorPrinters.Count > 0)
                        if (SelectedDorrelorPrinters[0] == printer)
                            SelectedDorrelorPrinters.Clear();
                    break;
                }
            // Next, the slot's stored printer object is removed by reference and the slot is
            // cleared. Remove returns false for a missing or null item, so either step may find
            // nothing without error.
            switch (t.Name)
            {
                case "CustomPrinter1":
                    DorrelorPrinters.Remove(Settings.Default.CustomPrinter1);
                    Settings.Default.CustomPrinter1 = null;
                    break;

                case "CustomPrinter2":
                    DorrelorPrinters.Remove(Settings.Default.CustomPrinter2);
                    Settings.Default.CustomPrinter2 = null;
                    break;

                case "CustomPrinter3":
                    DorrelorPrinters.Remove(Settings.Default.CustomPrinter3);
                    Settings.Default.CustomPrinter3 = null;
                    break;

                case "CustomPrinter4":
                    DorrelorPrinters.Remove(Settings.Default.CustomPrinter4);
                    Settings.Default.CustomPrinter4 = null;
                    break;

                case "CustomPrinter5":
                    DorrelorPrinters.Remove(Settings.Default.CustomPrinter5);
                    Settings.Default.CustomPrinter5 = null;
                    break;

                case "CustomPrinter6":
                    DorrelorPrinters.Remove(Settings.Default.CustomPrinter6);
                    Settings.Default.CustomPrinter6 = null;
                    break;

                case "CustomPrinter7":
                    DorrelorPrinters.Remove(Settings.Default.CustomPrinter7);
                    Settings.Default.CustomPrinter7 = null;
                    break;

                case "CustomPrinter8":
                    DorrelorPrinters.Remove(Settings.Default.CustomPrinter8);
                    Settings.Default.CustomPrinter8 = null;
                    break;

                case "CustomPrinter9":
                    DorrelorPrinters.Remove(Settings.Default.CustomPrinter9);
                    Settings.Default.CustomPrinter9 = null;
                    break;

                case "CustomPrinter10":
                    DorrelorPrinters.Remove(Settings.Default.CustomPrinter10);
                    Settings.Default.CustomPrinter10 = null;
                    break;
            }
        }

        private void PopulateAvailablePrinters()
        {
            // Runs in the discovery completion handler. For each agent it reads version data over
            // SNMP and runs a liveness check synchronously, then adds one entry.
            if (_dorrelorAgents != null)
            {
                // Index i assumes DorrelorPrinters was empty on entry, so that DorrelorPrinters[i] is the
                // entry just added. The constructor and CloseConfiguration both meet that
                // condition.
                var i = 0;
                //Populate DorrelorPrinters from the Agents discovered
                foreach (LantavoDorrelorAgent agent in _dorrelorAgents)
                {
                    drarezoVersionInfo version = null;
                    DrarezoPrinterInfo.ReadOnce(agent, ref version, Settings.Default.SNMPCommunity);

                    bool isFiltered = false;
                    // With IPv4Only set, IPv6 agents are marked as filtered when the entry is
                    // created. Because `&` does not short-circuit, the address is parsed even when
                    // the setting is off.
                    if (Settings.Default.IPv4Only & IPAddress.Parse(agent.IpAddress).AddressFamily == AddressFamily.InterNetworkV6)
                        isFiltered = true;
                    DorrelorPrinters.Add(new DorrelorPrinter
                    {
                        PrinterTitle = agent.DisplayName,
                        IPAddress = agent.IpAddress,
                        ImageSource = _imagepath + agent.Model.Substring(4) + ".png",
                        BigImageSource = _imagepath + agent.Model.Substring(4) + "D.png",
                        DorrelorAgent = agent,
                        IsFiltered = isFiltered.ToString(),
                        IsAlive = (Wol.IsAlive(agent.IpAddress)) ? null : "False",
                        ScannerVersion = "N/A"
                    });
                    if (version.VersionInfos != null)
                        foreach (var item in version.VersionInfos)
                        {
                            switch (item.DisplayName)
                            {
                                case "SoftwareVersion":

                                    DorrelorPrinters[i].SoftwareVersion = item.Version;
                                    break;

                                case "SerialNumber":
                                    DorrelorPrinters[i].SerialNumber = item.Version;
                                    break;

                                case "PrinterFirmwareVersion":
                                    DorrelorPrinters[i].FirmwareVersion = item.Version;
                                    break;
                                // the version for the scanner is not always on so we have to null out the value first or the old one will be displayed
                                case "ScannerFirmwareVersion":
                                    DorrelorPrinters[i].ScannerVersion = item.Version;
                                    break;
                            }
                        }
                    i++;
                }

                // The timer starts here once the first list is built, set up the same way as in
                // CloseConfiguration.
                if (Settings.Default.RefreshInterval != 0)
                {
                    _refreshTimer.Interval = TimeSpan.FromMinutes(Settings.Default.RefreshInterval);
                    _refreshTimer.Tick -= _refreshTimer_Tick;
                    _refreshTimer.Tick += _refreshTimer_Tick;
                    _refreshTimer.Start();
                }
                // ExpandMessage is set only when at least one printer exists, and nothing in this
                // method resets it.
                if (DorrelorPrinters.Count > 0) ExpandMessage = "Expand";
            }
        }

        private void OpenBrowser(object x)
        {
            // Process.Start with a string hands it to the shell, so a URL opens in its default
            // handler. The command parameter must be a string.
            Process.Start((string) x);
        }

        private void UnitChange(object x)
        {
            // "0" selects imperial and "1" metric, and the two flags are always set opposite to
            // each other; any other value changes nothing. DoRolls reads Imperial, so displayed
            // roll sizes change at the next read.
            switch ((String) x) // can't switch on object so cast to a string
            {
                case "0":
                    Settings.Default.Imperial = true;
                    Settings.Default.Metric = false;
                    break;

                case "1":
                    Settings.Default.Metric = true;
                    Settings.Default.Imperial = false;
                    break;
            }
        }

        /// <summary>
        ///     RefreshList sets the SNMPCommunityChanged property so that the list will be rebuilt when you close the
        ///     configuration window
        /// </summary>
        private void RefreshList()
        {
            // Only sets the flag. The rebuild itself happens in CloseConfiguration.
            _snmpCommunityChanged = true;
        }



        #endregion
    }
}
