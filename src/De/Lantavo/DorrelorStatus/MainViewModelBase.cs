/*
 * Base of the main view model: holds the shared printer manager, the selected printer and the
 * filter state, and hides IPv6 printers from the list while the IPv4-only setting is on.
 */
using System;
using System.Net;
using System.Net.Sockets;
using GalaSoft.MvvmLight;

namespace De.Lantavo.DorrelorStatus
{
    public class MainViewModelBase : ViewModelBase
    {
        protected readonly DorrelorPrinterManager _printerManager;

        /// <summary>The IPv4-only setting that the list was last filtered with.</summary>
        protected bool _listIsFiltered;

        private DorrelorPrinter _selectedDorrelorPrinter;

        public MainViewModelBase(DorrelorPrinterManager printerManager)
        {
            if (printerManager == null)
            {
                throw new ArgumentNullException("printerManager");
            }
            _printerManager = printerManager;
            RefreshDorrelorPrinters();
        }

        public DorrelorPrinterManager PrinterManager
        {
            get { return _printerManager; }
        }

        public DorrelorPrinter SelectedDorrelorPrinter
        {
            get { return _selectedDorrelorPrinter; }
            set { Set(ref _selectedDorrelorPrinter, value); }
        }

        /// <summary>
        /// Marks IPv6 printers as filtered while IPv4Only is on and clears the mark otherwise; a
        /// selected printer that becomes hidden is deselected.
        /// </summary>
        public void RefreshDorrelorPrinters()
        {
            _listIsFiltered = _printerManager.CurrentSettings.IPv4Only;
            foreach (var printer in _printerManager.DorrelorPrinters)
            {
                if (_listIsFiltered && IPAddress.Parse(printer.DorrelorAgent.IpAddress).AddressFamily == AddressFamily.InterNetworkV6)
                    printer.IsFiltered = "True";
                else
                    printer.IsFiltered = "False";
                if (SelectedDorrelorPrinter == printer && printer.IsFiltered == "True")
                    SelectedDorrelorPrinter = null;
            }
        }
    }
}
