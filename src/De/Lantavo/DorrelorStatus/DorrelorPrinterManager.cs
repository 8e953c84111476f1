/*
 * Extends the printer manager base with a periodic refresh and with the reaction to the
 * configuration panel closing. On the closing message it rereads the settings file written by the
 * configuration view, clears printers that no longer apply and restarts discovery. It then
 * switches the unit system and re-arms the refresh timer. Each timer tick requests fresh details
 * for every printer that is not busy, and the results are applied to the printer through the
 * dispatcher helper.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Database.Filters;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using De.Lantavo.Common.Localization;
using talvolio;

namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    /// DORRELOR core manager to control the printers, get/set data to a printer etc.
    /// </summary>
    public class DorrelorPrinterManager : DorrelorPrinterManagerBase
    {
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, so the
        /// refresh loop runs on that thread.
        /// </summary>
        private DispatcherTimer _refreshTimer = new DispatcherTimer();

        #region constructor

        public DorrelorPrinterManager(): base()
        {
            Messenger.Default.Register(this, new Action<ConfigurationMessageObject>(HandleConfigurationMessage));
        }

        #endregion

        #region private & protected methods

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            foreach (DorrelorPrinter printer in DorrelorPrinters)
            {
                // Busy printers are skipped so that a tick does not start a second request while
                // one is still running; IsRefreshing is set before the request starts.
                if (!printer.IsBusy)
                {
                    printer.IsRefreshing = true;
                    GetPrinterDetail(printer);
                }
            }
        }

        protected override void UpdateRefreshTimer()
        {
            // An interval of 0, the first entry offered in the configuration list, turns
            // refreshing off. Any other value is in minutes, so 5 refreshes every five minutes.
            if (CurrentSettings.RefreshInterval != 0)
            {
                _refreshTimer.Interval = TimeSpan.FromMinutes(CurrentSettings.RefreshInterval);
                // Detaching before attaching keeps exactly one handler, even though this method
                // runs again after every settings change.
                _refreshTimer.Tick -= RefreshTimer_Tick;
                _refreshTimer.Tick += RefreshTimer_Tick;
                _refreshTimer.Start();
            }
            else
            {
                _refreshTimer.Stop();
            }
        }

        protected override void PopulatePrinterDetails(DorrelorPrinter printer, drarezoStatusInfo dorrelorStatusInfo, drarezoPendingJobInfo pendingJobInfo)
        {
            LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
           {
               base.PopulatePrinterDetails(printer, dorrelorStatusInfo, pendingJobInfo);              
           });
        }
        #endregion

        #region Handle Message

        private void HandleConfigurationMessage(ConfigurationMessageObject obj)
        {
            try
            {
                if (!obj.IsInConfiguration)
                {
                    // The custom printer addresses are captured before the settings are reread, so
                    // they can be compared with the new list afterwards.
                    var ipList = CurrentSettings.CustomPrinters.Where(x => !string.IsNullOrEmpty(x.IPAddressOrHostname)).Select(x => x.IPAddressOrHostname).ToList();

                    /* first attempt to read all values*/
                    try
                    {
                        // If the file cannot be read, the error is traced and the previous
                        // CurrentSettings stay in use for the steps below.
                        CurrentSettings = LantavoXmlManager.DeserializeFrom<DorrelorStatusSetting>(SettingFilePath);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }

                    // A changed community clears every printer, so all of them are fetched again
                    // with the new value. Otherwise only the custom printers removed from the list
                    // are cleared, matched by exact string: old {A, B} and new {B} clears A.
                    if (SnmpCommunity != CurrentSettings.SNMPCommunity)
                    {
                        SnmpCommunity = CurrentSettings.SNMPCommunity;
                        ClearDorrelorPrinters();
                    }
                    else
                    {
                        var removals = ipList.Where(x => !CurrentSettings.CustomPrinters.Any(y => y.IPAddressOrHostname == x));
                        ClearDorrelorPrinters(removals);                       
                    }

                    StartPrinterDiscovery();

                    if (CurrentSettings.UnitSystem == LantavoUnitSystem.Imperial)
                    {
                        LantavoConversion.CurrentSystem = LantavoConversion.AvailableSystems.FirstOrDefault(y => y.IsImperial); 
                    }
                    else
                    {
                        LantavoConversion.CurrentSystem = LantavoConversion.AvailableSystems.FirstOrDefault(y => !y.IsImperial);
                    }

                    // Re-applies the timer so a changed interval, or a switch to 0, takes effect
                    // at once.
                    UpdateRefreshTimer();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion
    }
}
