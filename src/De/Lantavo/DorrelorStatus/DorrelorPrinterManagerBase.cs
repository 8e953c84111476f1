/*
 * The printer manager's core: reads the settings, finds printers (network discovery plus the custom
 * printers of the settings), reads a printer's details over SNMP off the UI thread and maps them
 * onto the printer, and validates custom addresses. Results are applied on the dispatcher of the
 * thread that created the manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using De.Lantavo.BroadcastSearch;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.DorrelorStatus.Properties;
using talvolio;
using static System.String;

namespace De.Lantavo.DorrelorStatus
{
    /// <summary>The bits of hrPrinterDetectedErrorState, numbered from the first octet's high bit.</summary>
    public enum ErrorStates
    {
        LowPaper = 0,
        NoPaper = 1,
        LowToner = 2,
        NoToner = 3,
        DoorOpen = 4,
        Jammed = 5,
        Offline = 6,
        Other = 7,
        NoRollLoaded = 8,
        OutputTrayMissing = 9,
        TonerMissing = 10,
        OutputNearFull = 11,
        OutputFull = 12
    }

    public class PrinterActionFinishedEventArgs : EventArgs
    {
        public PrinterActionFinishedEventArgs(bool success, DorrelorPrinter printer)
        {
            Success = success;
            Printer = printer;
        }

        public bool Success { get; private set; }
        public DorrelorPrinter Printer { get; private set; }
    }

    public class DorrelorPrinterManagerBase : ObservableObject
    {
        private const string _imagepath = "/DORRELOR Status;component/Images/";
        /// <summary>Serializes the SNMP reads of the details requests.</summary>
        private static readonly object _lockObject = new object();
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private bool _isDiscovering;
        private bool _isValidating;

        public DorrelorPrinterManagerBase()
        {
            DorrelorPrinters = new ObservableCollection<DorrelorPrinter>();
            SettingFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DORRELOR Status", "DorrelorStatusSetting.xml");
            try
            {
                CurrentSettings = LantavoXmlManager.DeserializeFrom<DorrelorStatusSetting>(SettingFilePath);
            }
            catch (Exception ex)
            {
                // A missing or unreadable file gives the defaults.
                LantavoTracer.TraceException(ex);
                CurrentSettings = new DorrelorStatusSetting();
            }
            SnmpCommunity = CurrentSettings.SNMPCommunity;
            LantavoConversion.CurrentSystem = LantavoConversion.AvailableSystems.FirstOrDefault(y => y.IsImperial == (CurrentSettings.UnitSystem == LantavoUnitSystem.Imperial));
            StartPrinterDiscovery();
        }

        public event EventHandler<PrinterActionFinishedEventArgs> ValidationFinished;

        public DorrelorStatusSetting CurrentSettings { get; set; }

        public string SettingFilePath { get; private set; }

        public string SnmpCommunity { get; set; }

        public ObservableCollection<DorrelorPrinter> DorrelorPrinters { get; private set; }

        public bool IsDiscovering
        {
            get { return _isDiscovering; }
            private set
            {
                _isDiscovering = value;
                RaisePropertyChanged("IsDiscovering");
            }
        }

        public bool IsValidating
        {
            get { return _isValidating; }
            private set
            {
                _isValidating = value;
                RaisePropertyChanged("IsValidating");
            }
        }

        /// <summary>
        /// Gathers the agents found on the network (when discovery is enabled) and those of the
        /// custom printers, adds a printer for each address not listed yet, then re-arms the timer.
        /// </summary>
        public void StartPrinterDiscovery()
        {
            IsDiscovering = true;
            var settings = CurrentSettings;
            var community = SnmpCommunity;
            // Printers already listed are not built (nor their versions read) again.
            var listed = new HashSet<string>(DorrelorPrinters.Select(p => p.IPAddress));
            Task.Run(() =>
            {
                var agents = new List<LantavoDorrelorAgent>();
                try
                {
                    if (settings.DiscoveryEnabled)
                        agents.AddRange(LantavoAddressGetter.FindAgentsAsync(community).Result);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                foreach (var custom in settings.CustomPrinters.Where(x => !IsNullOrEmpty(x.IPAddressOrHostname)))
                {
                    var agent = LantavoAddressGetter.ManualAgent(custom.IPAddressOrHostname, community);
                    if (agent != null && agents.All(a => a.IpAddress != agent.IpAddress))
                        agents.Add(agent);
                }
                return agents.Where(agent => !listed.Contains(agent.IpAddress)).Select(agent => CreatePrinter(agent, agent.IpAddress, community)).ToList();
            }).ContinueWith(t => _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (t.Exception != null)
                    LantavoTracer.TraceException(t.Exception);
                else
                    foreach (var printer in t.Result.Where(p => DorrelorPrinters.All(x => x.IPAddress != p.IPAddress)))
                        DorrelorPrinters.Add(printer);
                IsDiscovering = false;
                UpdateRefreshTimer();
            })));
        }

        /// <summary>
        /// Marks the printer busy and reads its status and pending jobs on a worker thread; the
        /// result is mapped by PopulatePrinterDetails on the dispatcher.
        /// </summary>
        public void GetPrinterDetail(DorrelorPrinter printer)
        {
            printer.BusyMessage = "Busy";
            printer.IPAddress = printer.DorrelorAgent.IpAddress;
            // A wake-on-LAN packet is sent only when the setting is on and a MAC is known.
            if (CurrentSettings.UseWOL & (printer.MACAddress != null))
                Wol.SendWakeOnLan(printer.MACAddress);
            var community = SnmpCommunity;
            Task.Run(() =>
            {
                lock (_lockObject)
                {
                    drarezoStatusInfo statusInfo = null;
                    drarezoPendingJobInfo pendingJobInfo = null;
                    // The versions are read once per printer object.
                    if (printer.LastUpdated == null)
                        ReadVersions(printer, printer.DorrelorAgent, community);
                    var answered = DrarezoPrinterInfo.ReadOnce(printer.DorrelorAgent, ref statusInfo, community);
                    DrarezoPrinterInfo.ReadOnce(printer.DorrelorAgent, ref pendingJobInfo, community);
                    return answered ? Tuple.Create(statusInfo, pendingJobInfo) : null;
                }
            }).ContinueWith(t => _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    if (t.Result != null)
                    {
                        printer.IsAlive = null;
                        printer.IsResponding = null;
                        PopulatePrinterDetails(printer, t.Result.Item1, t.Result.Item2);
                    }
                    else
                    {
                        printer.IsResponding = "False";
                        printer.IsAlive = "False";
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                printer.IsRefreshing = false;
                printer.BusyMessage = null;
            })));
        }

        /// <summary>
        /// Asks the address over SNMP; ValidationFinished reports success with the new printer, or
        /// failure when nothing answers.
        /// </summary>
        public void ValidatePrinter(string address)
        {
            IsValidating = true;
            var community = SnmpCommunity;
            Task.Run(() =>
            {
                var agent = LantavoAddressGetter.ManualAgent(address, community);
                return agent == null ? null : CreatePrinter(agent, address, community);
            }).ContinueWith(t => _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                IsValidating = false;
                var printer = t.Exception == null ? t.Result : null;
                ValidationFinished?.Invoke(this, new PrinterActionFinishedEventArgs(printer != null, printer));
            })));
        }

        public void ClearDorrelorPrinters()
        {
            DorrelorPrinters.Clear();
        }

        /// <summary>Removes the printers entered under the given addresses or host names.</summary>
        public void ClearDorrelorPrinters(IEnumerable<string> addresses)
        {
            foreach (var address in addresses.ToList())
                foreach (var printer in DorrelorPrinters.Where(p => p.IpAddressOrHostname == address || p.IPAddress == address).ToList())
                    DorrelorPrinters.Remove(printer);
        }

        protected virtual void UpdateRefreshTimer()
        {
        }

        private static DorrelorPrinter CreatePrinter(LantavoDorrelorAgent agent, string enteredAddress, string community)
        {
            var printer = new DorrelorPrinter
            {
                PrinterTitle = agent.DisplayName,
                IPAddress = agent.IpAddress,
                IpAddressOrHostname = enteredAddress,
                PrinterModel = agent.Model,
                MACAddress = agent.GetMacAddress(),
                ImageSource = _imagepath + agent.Model?.Substring(4) + ".png",
                BigImageSource = _imagepath + agent.Model?.Substring(4) + "D.png",
                DorrelorAgent = agent,
                IsFiltered = "False",
                ScannerVersion = "N/A",
            };
            ReadVersions(printer, agent, community);
            return printer;
        }

        private static void ReadVersions(DorrelorPrinter printer, LantavoDorrelorAgent agent, string community)
        {
            drarezoVersionInfo version = null;
            if (!DrarezoPrinterInfo.ReadOnce(agent, ref version, community) || version.VersionInfos == null)
                return;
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
        }

        /// <summary>
        /// Called on the details worker thread with the status and pending-job results, and
        /// overwrites the printer's display fields. A field no case touches keeps its value from
        /// the previous read.
        /// </summary>
        protected virtual void PopulatePrinterDetails(DorrelorPrinter printer, drarezoStatusInfo dorrelorStatusInfo, drarezoPendingJobInfo pendingJobInfo)
        {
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
                        printer.CounterAType = dorrelorStatusInfo.NumberOfColorants <= 1
                                                   ? StringHelpers.TitleCase(dorrelorStatusInfo.MarkerColorantInfos[0].Value)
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
                    var job = new DorrelorPendingJob();
                    job.PendingTitle = item.dorrelorQueuePendingTitle;
                    job.PendingUserName = item.dorrelorQueuePendingUserName;
                    job.PendingState = item.dorrelorQueuePendingState;
                    job.PendingStatus = item.dorrelorQueuePendingStatus;
                    job.PendingMediaName = item.dorrelorQueuePendingMediaName;
                    job.PendingLastSubmitted = DateTime.Parse(item.dorrelorQueuePendingLastSubmitted).ToString();
                    printer.DorrelorPendingJobs.Add(job);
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
                    if (CheckDetectedErrorState(i, dorrelorStatusInfo.hrPrinterDetectedErrorState))
                        switch (i)
                        {
                            case (int) ErrorStates.LowPaper:
                                printer.StatusMessage = Resources.PaperLow + " ";
                                break;

                            // No-paper uses the Status2.png indicator rather than Error.png.
                            case (int) ErrorStates.NoPaper:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.PaperEmpty + " ";
                                printer.StatusIndicator = _imagepath + "Status2.png";
                                break;

                            case (int) ErrorStates.LowToner:
                                printer.StatusMessage = Resources.TonerLow + " ";
                                break;

                            case (int) ErrorStates.NoToner:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.TonerEmpty + " ";
                                printer.StatusIndicator = _imagepath + "Error.png";
                                break;

                            case (int) ErrorStates.DoorOpen:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.DoorOpen + " ";
                                printer.StatusIndicator = _imagepath + "Error.png";
                                break;

                            case (int) ErrorStates.Jammed:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.PaperJam + " ";
                                printer.StatusIndicator = _imagepath + "Error.png";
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
                                    printer.StatusIndicator = _imagepath + "Error.png";
                                }
                                break;

                            case (int) ErrorStates.Other:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.ServiceNeeded + " ";
                                printer.StatusIndicator = _imagepath + "Error.png";
                                break;

                            case (int) ErrorStates.TonerMissing:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.TonerMissing + " ";
                                printer.StatusIndicator = _imagepath + "Error.png";
                                break;

                            case (int) ErrorStates.OutputFull:
                                printer.IsAlive = "False";
                                printer.StatusMessage = Resources.OutputTrayFull + " ";
                                printer.StatusIndicator = _imagepath + "Error.png";
                                break;
                        }
                }
            // A non-blank display state from the queue overrides every message chosen above. It
            // gets the same trailing space as the other messages.
            if (!String.IsNullOrWhiteSpace(dorrelorStatusInfo.dorrelorQueueCurrentDisplayPrinterState))
                printer.StatusMessage = dorrelorStatusInfo.dorrelorQueueCurrentDisplayPrinterState + " ";
        }

        private List<string[,]> DoRolls(drarezoStatusInfo statusInfo)
        {
            // Produces one entry per input, in input order. Types 3 and 5 show width and length;
            // all other types show width only.
            var rolls = new List<string[,]>();
            for (var i = 0; i < statusInfo.InputInfos.Count(); i++)
            {
                var level = statusInfo.InputInfos[i].CurrentLevel;
                var rollType = statusInfo.InputInfos[i].Type;
                if (rollType == 3 | rollType == 5)
                {
                    if (LantavoConversion.CurrentSystem.IsImperial)
                    {
                        // Imperial example: X 914400 and feed 1524000 give 914400 / 25400 = 36.0
                        // and 60.0, so the text is 36.0" x 60.0", a carriage return, then the
                        // media name. The image is Media-2.png when the feed value is -2,
                        // Media100.png when the level is 1, and otherwise Media{level}.png.
                        rolls.Add(new[,]
                        {
                            {
                                statusInfo.InputInfos[i].MediaDimFeedDirChosen == -2
                                    ? Resources.Empty
                                    : ((decimal) statusInfo.InputInfos[i].MediaDimXFeedDirChosen / 25400).ToString("N1") + "\" x " + ((decimal) statusInfo.InputInfos[i].MediaDimFeedDirChosen / 25400).ToString("N1") + @""""
                                      + "\r" + StringHelpers.TitleCase(statusInfo.InputInfos[i].MediaName),
                                statusInfo.InputInfos[i].MediaDimFeedDirChosen == -2
                                    ? _imagepath + "Media-2.png"
                                    : statusInfo.InputInfos[i].CurrentLevel == 1
                                          ? _imagepath + "Media100.png"
                                          : _imagepath + "Media" + statusInfo.InputInfos[i].CurrentLevel + ".png"
                            }
                        });
                    }
                    else
                    {
                        // Metric keeps the first three characters of each value's decimal text;
                        // e.g. 914000 and 610000 give "914mm x 610mm". The image rules match the
                        // imperial branch.
                        rolls.Add(new[,]
                        {
                            {
                                statusInfo.InputInfos[i].MediaDimFeedDirChosen == -2
                                    ? Resources.Empty
                                    : statusInfo.InputInfos[i].MediaDimXFeedDirChosen.ToString().Substring(0, 3) + "mm x " + statusInfo.InputInfos[i].MediaDimFeedDirChosen.ToString().Substring(0, 3) + "mm"
                                      + "\r" + StringHelpers.TitleCase(statusInfo.InputInfos[i].MediaName),
                                statusInfo.InputInfos[i].MediaDimFeedDirChosen == -2
                                    ? _imagepath + "Media-2.png"
                                    : statusInfo.InputInfos[i].CurrentLevel == 1
                                          ? _imagepath + "Media100.png"
                                          : _imagepath + "Media" + statusInfo.InputInfos[i].CurrentLevel + ".png"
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
                    if (LantavoConversion.CurrentSystem.IsImperial)
                    {
                        rolls.Add(new[,]
                        {
                            {
                                level == -2 ? Resources.Empty : (statusInfo.InputInfos[i].MediaDimXFeedDirChosen / 25400) + @"""" + "\r" + StringHelpers.TitleCase(statusInfo.InputInfos[i].MediaName),
                                _imagepath + "Media" + statusInfo.InputInfos[i].CurrentLevel + ".png"
                            }
                        });
                    }
                    else
                    {
                        // Width only, using the same first-three-characters rule, e.g. 914000
                        // gives "914mm".
                        rolls.Add(new[,]
                        {
                            {
                                level == -2 ? Resources.Empty : statusInfo.InputInfos[i].MediaDimXFeedDirChosen.ToString().Substring(0, 3) + "mm" + "\r" + StringHelpers.TitleCase(statusInfo.InputInfos[i].MediaName),
                                _imagepath + "Media" + statusInfo.InputInfos[i].CurrentLevel + ".png"
                            }
                        });
                    }
                }
            }
            return rolls;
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
    }
}
