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
                // Both info objects start as null and doSNMPWork fills them through ref.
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
                        DrarezoPrinterInfo.doSNMPWork(printer.DorrelorAgent, ref version, Settings.Default.SNMPCommunity);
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


                // Unlike the version read, these two reads sit outside the try. An exception here
                // ends DoWork, and the worker delivers it to the completion handler as its error.
                DrarezoPrinterInfo.doSNMPWork(printer.DorrelorAgent, ref dorrelorStatusInfo, Settings.Default.SNMPCommunity);
                DrarezoPrinterInfo.doSNMPWork(printer.DorrelorAgent, ref pendingJobInfo, Settings.Default.SNMPCommunity);

                // Runs on the worker thread while the lock is still held, so property-change
                // notifications for this printer are raised from that thread.
                PopulatePrinterDetails(printer, dorrelorStatusInfo, pendingJobInfo);
            }
        }

        /// <summary>
        ///     Handles the RunWorkerCompleted event of the _detailsBgWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs" /> instance containing the event data.</param>
        private void _detailsBgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reading e.Result throws when DoWork ended with an exception. The empty catch then
            // leaves BusyMessage and IsRefreshing as they were.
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
                    DrarezoPrinterInfo.doSNMPWork(agent, ref version, Settings.Default.SNMPCommunity);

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
        /// Called on the details worker thread with the status and pending-job results, and
        /// overwrites the printer's display fields. A field no case touches keeps its value from
        /// the previous read. The constant b is only the value each error bit is compared against.
        /// </summary>
        private void PopulatePrinterDetails(DorrelorPrinter printer, drarezoStatusInfo dorrelorStatusInfo, drarezoPendingJobInfo pendingJobInfo)
        {
            const bool b = true;

            // PrintNetUrl is rebuilt from the current address on every read. The MAC stored here
            // is what GetDorrelorPrinterDetail later uses for wake-on-LAN.
            printer.PrintNetUrl = StringHelpers.ToIpVersionDependentUrl(printer.IPAddress);
            printer.MACAddress = dorrelorStatusInfo.MACAddress;

            if (dorrelorStatusInfo.InputInfos != null)
            {
                //build the roll structure
                var rolls = DoRolls(dorrelorStatusInfo);
                // Each rolls entry is a 1×2 array: [0,0] holds the size-and-media text and [0,1]
                // the image path, which goes into the RollNQuantity property. Counts 1 to 5 fill
                // that many roll slots in order. Zero or more than five rolls change nothing, and
                // slots beyond the count keep their old values.
                switch (rolls.Count)
                {
                    case 1:
                        printer.Roll1Media = rolls[0][0, 0];
                        printer.Roll1Quantity = rolls[0][0, 1];
                        break;

                    case 2:
                        printer.Roll1Media = rolls[0][0, 0];
                        printer.Roll1Quantity = rolls[0][0, 1];
                        printer.Roll2Media = rolls[1][0, 0];
                        printer.Roll2Quantity = rolls[1][0, 1];

                        break;

                    case 3:
                        printer.Roll1Media = rolls[0][0, 0];
                        printer.Roll1Quantity = rolls[0][0, 1];
                        printer.Roll2Media = rolls[1][0, 0];
                        printer.Roll2Quantity = rolls[1][0, 1];
                        printer.Roll3Media = rolls[2][0, 0];
                        printer.Roll3Quantity = rolls[2][0, 1];
                        break;

                    case 4:
                        printer.Roll1Media = rolls[0][0, 0];
                        printer.Roll1Quantity = rolls[0][0, 1];
                        printer.Roll2Media = rolls[1][0, 0];
                        printer.Roll2Quantity = rolls[1][0, 1];
                        printer.Roll3Media = rolls[2][0, 0];
                        printer.Roll3Quantity = rolls[2][0, 1];
                        printer.Roll4Media = rolls[3][0, 0];
                        printer.Roll4Quantity = rolls[3][0, 1];
                        break;

                    case 5:
                        printer.Roll1Media = rolls[0][0, 0];
                        printer.Roll1Quantity = rolls[0][0, 1];
                        printer.Roll2Media = rolls[1][0, 0];
                        printer.Roll2Quantity = rolls[1][0, 1];
                        printer.Roll3Media = rolls[2][0, 0];
                        printer.Roll3Quantity = rolls[2][0, 1];
                        printer.Roll4Media = rolls[3][0, 0];
                        printer.Roll4Quantity = rolls[3][0, 1];
                        printer.Roll5Media = rolls[4][0, 0];
                        printer.Roll5Quantity = rolls[4][0, 1];
                        break;
                }
            }

            if (dorrelorStatusInfo.MarkerSuppliesInfos != null)
                switch (dorrelorStatusInfo.MarkerSuppliesInfos.Count())
                {
                    case 1:
                        // On single-supply printers, the three listed models always show the full
                        // image and OK text, whatever level they report. Other models show
                        // "TonerK{level}.png"; e.g. level 45 gives TonerK45.png and the text "45%
                        // " plus the title-cased colorant name. Level -2 shows the Empty text with
                        // image TonerK-2.png.
                        if (printer.DorrelorAgent.Model == "DORRELOR 7170K" | printer.DorrelorAgent.Model == "DORRELOR 770K" | printer.DorrelorAgent.Model == "DORRELOR 7570K")
                        {
                            printer.TonerKQuantity = _imagepath + "TonerK100.png";
                            printer.TonerKText = Resources.OK;
                        }

                        else
                        {
                            printer.TonerKQuantity = _imagepath + "TonerK" + dorrelorStatusInfo.MarkerSuppliesInfos[0].Level + ".png";
                            printer.TonerKText = dorrelorStatusInfo.MarkerSuppliesInfos[0].Level == -2 ? Resources.Empty : dorrelorStatusInfo.MarkerSuppliesInfos[0].Level + "% " + StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[0].Value);
                        }
                        break;

                    case 4:
                        // On four-supply printers, supply indices map 3 to K, 0 to C, 1 to M and 2
                        // to Y, and each colorant name comes from the same index. Model "DORRELOR 600"
                        // always shows full and OK. Supply counts other than 1 and 4 leave all
                        // toner fields untouched.
                        if (printer.DorrelorAgent.Model == "DORRELOR 600")
                        {
                            printer.TonerKQuantity = _imagepath + "TonerK100.png";
                            printer.TonerCQuantity = _imagepath + "TonerC100.png";
                            printer.TonerMQuantity = _imagepath + "TonerM100.png";
                            printer.TonerYQuantity = _imagepath + "TonerY100.png";
                            printer.TonerKText = Resources.OK;
                            printer.TonerCText = Resources.OK;
                            printer.TonerMText = Resources.OK;
                            printer.TonerYText = Resources.OK;
                        }
                        else
                        {
                            printer.TonerKQuantity = _imagepath + "TonerK" + dorrelorStatusInfo.MarkerSuppliesInfos[3].Level + ".png";
                            printer.TonerKText = dorrelorStatusInfo.MarkerSuppliesInfos[3].Level == -2 ?
                                                     Resources.Empty :
                                                     dorrelorStatusInfo.MarkerSuppliesInfos[3].Level + "% " + StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[3].Value);
                            printer.TonerCQuantity = _imagepath + "TonerC" + dorrelorStatusInfo.MarkerSuppliesInfos[0].Level + ".png";
                            printer.TonerCText = dorrelorStatusInfo.MarkerSuppliesInfos[0].Level == -2 ?
                                                     Resources.Empty :
                                                     dorrelorStatusInfo.MarkerSuppliesInfos[0].Level + "% " + StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[0].Value);
                            printer.TonerMQuantity = _imagepath + "TonerM" + dorrelorStatusInfo.MarkerSuppliesInfos[1].Level + ".png";
                            printer.TonerMText = dorrelorStatusInfo.MarkerSuppliesInfos[1].Level == -2 ?
                                                     Resources.Empty :
                                                     dorrelorStatusInfo.MarkerSuppliesInfos[1].Level + "% " + StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[1].Value);
                            printer.TonerYQuantity = _imagepath + "TonerY" + dorrelorStatusInfo.MarkerSuppliesInfos[2].Level + ".png";
                            printer.TonerYText = dorrelorStatusInfo.MarkerSuppliesInfos[2].Level == -2 ?
                                                     Resources.Empty :
                                                     dorrelorStatusInfo.MarkerSuppliesInfos[2].Level + "% " + StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[2].Value);
                        }



                        break;
                }

            if (dorrelorStatusInfo.CounterInfos != null)
                switch (dorrelorStatusInfo.CounterInfos.Count())
                {
                    // Each counter text is the total, a space, then the title-cased unit; e.g.
                    // total 1200 becomes "1200 " followed by the unit. Two counters fill the total
                    // and counter A, typed by the first colorant. Three counters type B only when
                    // more than one colorant is reported. The default case covers every other
                    // count and reads counter and colorant indices 0 to 3, so it expects at least
                    // four of each.
                    case 2:
                        printer.TotalRunValue = dorrelorStatusInfo.CounterInfos[0].Total + " " + StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[0].Unit);
                        printer.CounterAValue = dorrelorStatusInfo.CounterInfos[1].Total + " " + StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[1].Unit);
                        printer.CounterAType = StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[0].Value);

                        break;

                    case 3:
                        printer.TotalRunValue = dorrelorStatusInfo.CounterInfos[0].Total + " " + StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[0].Unit);
                        printer.CounterAValue = dorrelorStatusInfo.CounterInfos[1].Total + " " + StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[1].Unit);
                        // Inside the true branch, the inner assignment to CounterAType is
                        // immediately overwritten by the outer assignment with the same value.
                        printer.CounterAType = dorrelorStatusInfo.NumberOfColorants <= 1
                                                   ? printer.CounterAType = StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[0].Value)
                                                   : "Color";
                        printer.CounterBValue = dorrelorStatusInfo.CounterInfos[2].Total + " " + StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[2].Unit);
                        printer.CounterBType = dorrelorStatusInfo.NumberOfColorants > 1
                                                   ? StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[3].Value)
                                                   : "";
                        break;

                    default:
                        printer.TotalRunValue = dorrelorStatusInfo.CounterInfos[0].Total + " " + StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[0].Unit);
                        printer.CounterAValue = dorrelorStatusInfo.CounterInfos[1].Total + " " + StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[1].Unit);
                        printer.CounterAType = "Color";
                        printer.CounterBValue = dorrelorStatusInfo.CounterInfos[2].Total + " " + StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[2].Unit);
                        printer.CounterBType = StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[3].Value);
                        printer.CounterCValue = dorrelorStatusInfo.CounterInfos[3].Total + " " + StringHelpers.TitleCase(dorrelorStatusInfo.CounterInfos[3].Unit);
                        printer.CounterCType = StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[0].Value);
                        break;
                }

            // Title "A", state "S" and status "T" give "A    ( S )    T". Without a title the
            // field is empty, even when a state is reported.
            printer.CurrentJob = dorrelorStatusInfo.dorrelorQueueCurrentJob.dorrelorQueueCurrentJobTitle != null
                                     ? dorrelorStatusInfo.dorrelorQueueCurrentJob.dorrelorQueueCurrentJobTitle + "    ( " + dorrelorStatusInfo.dorrelorQueueCurrentJob.dorrelorQueueCurrentJobState + " )    " +
                                       dorrelorStatusInfo.dorrelorQueueCurrentJob.dorrelorQueueCurrentJobStatus
                                     : Empty;


            // A new collection is built on every read and replaces the previous one, so finished
            // jobs drop out; null job info clears the list. Each submission time is parsed with
            // DateTime.Parse and reformatted in the current culture; text that does not parse
            // throws.
            if (pendingJobInfo.PendingJobInfos != null)
            {
                printer.DorrelorPendingJobs = new ObservableCollection<DorrelorPendingJob>();
                foreach (gvdkipPendingJob item in pendingJobInfo.PendingJobInfos)
                {
                    var k = new DorrelorPendingJob();
                    k.PendingTitle = item.dorrelorQueuePendingTitle;
                    k.PendingUserName = item.dorrelorQueuePendingUserName;
                    k.PendingState = item.dorrelorQueuePendingState;
                    k.PendingStatus = item.dorrelorQueuePendingStatus;
                    k.PendingMediaName = item.dorrelorQueuePendingMediaName;
                    k.PendingLastSubmitted = DateTime.Parse(item.dorrelorQueuePendingLastSubmitted).ToString();
                    printer.DorrelorPendingJobs.Add(k);
                }
            }
            else
                printer.DorrelorPendingJobs = null;

            // LastUpdated is set only after all data is mapped. Its non-null value makes later
            // DoWork calls skip the version read.
            printer.LastUpdated = DateTime.Now.ToString();

            // A nonzero hrPrinterStatus selects the indicator image "Status{n}.png", e.g. 4 gives
            // Status4.png. Values 2 and 3 both show Ready. Values outside 1 to 5 set the image but
            // keep the previous message, and 0 changes neither.
            if (dorrelorStatusInfo.hrPrinterStatus != 0)
            {
                printer.StatusIndicator = _imagepath + "Status" + dorrelorStatusInfo.hrPrinterStatus + ".png";
                switch (dorrelorStatusInfo.hrPrinterStatus)
                {
                    case 1:
                        printer.StatusMessage = Resources.SleepMode + " ";
                        break;

                    case 2:
                        printer.StatusMessage = Resources.Ready + " ";
                        break;

                    case 3:
                        printer.StatusMessage = Resources.Ready + " ";
                        break;

                    case 4:
                        printer.StatusMessage = Resources.Printing + " ";
                        break;

                    case 5:
                        printer.StatusMessage = Resources.WarmingUp + " ";
                        break;
                }
            }

            // Bits 0 to 12 of the detected error state are tested in index order. A later set bit
            // overwrites the message and indicator chosen for an earlier one, so when several
            // errors are set, the highest matching index decides what is shown. Bits with no
            // matching case do nothing. The cases that set IsAlive to "False" mark the printer as
            // down.
            if (dorrelorStatusInfo.hrPrinterDetectedErrorState != null)
                for (var i = 0; i < 13; i++)
                {
                    var value = CheckDetectedErrorState(i, dorrelorStatusInfo.hrPrinterDetectedErrorState);
                    if (value == b)
                        switch (i)
                        {
                            case (int) ErrorStates.LowPaper:
                                printer.StatusMessage = Resources.PaperLow + " ";
                                break;

                            // No-paper uses the Status2.png indicator rather than Error.png.
                            case (int) ErrorStates.NoPaper:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.PaperEmpty + " ";
                                printer.StatusIndicator = "/DORRELOR Status;component/Images/Status2.png";
                                break;

                            case (int) ErrorStates.LowToner:
                                printer.StatusMessage = Resources.TonerLow + " ";
                                break;

                            case (int) ErrorStates.NoToner:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.TonerEmpty + " ";
                                printer.StatusIndicator = "/DORRELOR Status;component/Images/Error.png";
                                break;

                            case (int) ErrorStates.DoorOpen:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.DoorOpen + " ";
                                printer.StatusIndicator = "/DORRELOR Status;component/Images/Error.png";
                                break;

                            case (int) ErrorStates.Jammed:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.PaperJam + " ";
                                printer.StatusIndicator = "/DORRELOR Status;component/Images/Error.png";
                                break;

                            // When status is 1, shown as sleep mode, and marker info exists, toner
                            // images are reset to full with "N/A" text for one or four supplies,
                            // and no error is raised. Otherwise the printer is marked down with
                            // the error image, and the message is left unchanged.
                            case (int) ErrorStates.NoRollLoaded:
                                if (dorrelorStatusInfo.hrPrinterStatus == 1 & dorrelorStatusInfo.MarkerInfos != null)
                                    switch (dorrelorStatusInfo.MarkerSuppliesInfos.Count())
                                    {
                                        case 1:
                                            printer.TonerKQuantity = _imagepath + "TonerK100.png";
                                            printer.TonerKText = "N/A";
                                            break;

                                        case 4:
                                            printer.TonerKQuantity = _imagepath + "TonerK100.png";
                                            printer.TonerKText = "N/A";
                                            printer.TonerCQuantity = _imagepath + "TonerC100.png";
                                            printer.TonerCText = "N/A";
                                            printer.TonerMQuantity = _imagepath + "TonerM100.png";
                                            printer.TonerMText = "N/A";
                                            printer.TonerYQuantity = _imagepath + "TonerY100.png";
                                            printer.TonerYText = "N/A";

                                            break;
                                    }
                                else
                                {
                                    printer.IsAlive = "False";
                                    printer.StatusIndicator = "/DORRELOR Status;component/Images/Error.png";
                                }
                                break;

                            case (int) ErrorStates.Other:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.ServiceNeeded + " ";
                                printer.StatusIndicator = "/DORRELOR Status;component/Images/Error.png";
                                break;

                            case (int) ErrorStates.TonerMissing:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.TonerMissing + " ";
                                printer.StatusIndicator = "/DORRELOR Status;component/Images/Error.png";
                                break;

                            case (int) ErrorStates.OutputFull:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.OutputTrayFull + " ";
                                printer.StatusIndicator = "/DORRELOR Status;component/Images/Error.png";
                                break;
                        }
                }
            // A non-blank display state from the queue overrides every message chosen above. It
            // gets the same trailing space as the other messages.
            if (!String.IsNullOrWhiteSpace(dorrelorStatusInfo.dorrelorQueueCurrentDisplayPrinterState))
                printer.StatusMessage = dorrelorStatusInfo.dorrelorQueueCurrentDisplayPrinterState + " ";
        }


        /// <summary>
        ///     Refreshes the printers.
        /// </summary>
        private void RefreshPrinters()
        {
            // if discovery is enabled, search the subnet for all agents
            if (Settings.Default.DiscoveryEnabled)
            {
                // The list is cleared only when discovery runs. Reading .Result blocks this worker
                // thread until the search finishes, and a failed search surfaces as an
                // AggregateException.
                _dorrelorAgents.Clear();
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
                // Discovery reruns only when it is enabled.
                _snmpCommunityChanged = false;
                DorrelorPrinters.Clear();
                SelectedDorrelorPrinters.Clear();
                if (Settings.Default.DiscoveryEnabled)
                {
                    DiscoveryMessage = "Busy";
                    _discoveryBgWorker.RunWorkerAsync();
                }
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
                    DrarezoPrinterInfo.doSNMPWork(agent, ref version, Settings.Default.SNMPCommunity);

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

        private List<string[,]> DoRolls(drarezoStatusInfo ksi)
        {
            // Produces one entry per input, in input order. Types 3 and 5 show width and length;
            // all other types show width only.
            var ri = new List<string[,]>();
            for (var i = 0; i < ksi.InputInfos.Count(); i++)
            {
                var roll = ksi.InputInfos[i].CurrentLevel;
                var rollType = ksi.InputInfos[i].Type;
                if (rollType == 3 | rollType == 5)
                {
                    if (Settings.Default.Imperial)
                    {
                        // Imperial example: X 914400 and feed 1524000 give 914400 / 25400 = 36.0
                        // and 60.0, so the text is 36.0" x 60.0", a carriage return, then the
                        // media name. The image is Media-2.png when the feed value is -2,
                        // Media100.png when the level is 1, and otherwise Media{level}.png.
                        ri.Add(new[,]
                        {
                            {
                                ksi.InputInfos[i].MediaDimFeedDirChosen == -2
                                    ? Resources.Empty
                                    : ((decimal) ksi.InputInfos[i].MediaDimXFeedDirChosen / 25400).ToString("N1") + "\" x " + ((decimal) ksi.InputInfos[i].MediaDimFeedDirChosen / 25400).ToString("N1") + @""""
                                      + "\r" + StringHelpers.TitleCase(ksi.InputInfos[i].MediaName),
                                ksi.InputInfos[i].MediaDimFeedDirChosen == -2
                                    ? _imagepath + "Media-2.png"
                                    : ksi.InputInfos[i].CurrentLevel == 1
                                          ? _imagepath + "Media100.png"
                                          : _imagepath + "Media" + ksi.InputInfos[i].CurrentLevel + ".png"
                            }
                        });
                    }
                    else
                    {
                        // Metric keeps the first three characters of each value's decimal text;
                        // e.g. 914000 and 610000 give "914mm x 610mm". The image rules match the
                        // imperial branch.
                        ri.Add(new[,]
                        {
                            {
                                ksi.InputInfos[i].MediaDimFeedDirChosen == -2
                                    ? Resources.Empty
                                    : ksi.InputInfos[i].MediaDimXFeedDirChosen.ToString().Substring(0, 3) + "mm x " + ksi.InputInfos[i].MediaDimFeedDirChosen.ToString().Substring(0, 3) + "mm"
                                      + "\r" + StringHelpers.TitleCase(ksi.InputInfos[i].MediaName),
                                ksi.InputInfos[i].MediaDimFeedDirChosen == -2
                                    ? _imagepath + "Media-2.png"
                                    : ksi.InputInfos[i].CurrentLevel == 1
                                          ? _imagepath + "Media100.png"
                                          : _imagepath + "Media" + ksi.InputInfos[i].CurrentLevel + ".png"
                            }
                        });
                    }
                }
                else
                {


                    // For other input types, the Empty text depends on CurrentLevel being -2
                    // rather than on the feed dimension. The image is always Media{level}.png,
                    // with no mapping of 1 to 100. The imperial width skips the decimal cast and
                    // the N1 formatting.
                    if (Settings.Default.Imperial)
                    {
                        ri.Add(new[,]
                        {
                            {
                                roll == -2 ? Resources.Empty : (ksi.InputInfos[i].MediaDimXFeedDirChosen / 25400) + @"""" + "\r" + StringHelpers.TitleCase(ksi.InputInfos[i].MediaName),
                                _imagepath + "Media" + ksi.InputInfos[i].CurrentLevel + ".png"
                            }
                        });
                    }
                    else
                    {
                        // Width only, using the same first-three-characters rule, e.g. 914000
                        // gives "914mm".
                        ri.Add(new[,]
                        {
                            {
                                roll == -2 ? Resources.Empty : ksi.InputInfos[i].MediaDimXFeedDirChosen.ToString().Substring(0, 3) + "mm" + "\r" + StringHelpers.TitleCase(ksi.InputInfos[i].MediaName),
                                _imagepath + "Media" + ksi.InputInfos[i].CurrentLevel + ".png"
                            }
                        });
                    }
                }
            }
            return ri;
        }

        private bool CheckDetectedErrorState(int error, byte[] errorState)
        {
            // Bits are numbered from the most significant bit of each byte. Error 0 tests byte 0
            // with mask 0x80; error 9 tests byte 1 with mask 1 << (7 - 1) = 0x40. Indices 8 to 12
            // read the second byte, so the caller's loop expects at least two bytes.
            if ((errorState[error / 8] & (1 << (7 - (error % 8)))) != 0)
                return true;
            return false;
        }

        #endregion
    }
}
