/*
 * Drives the main status view on top of MainViewModelBase, which supplies the shared printer
 * manager, the selected printer, the filter state and the list refresh. It mirrors the manager's
 * IsDiscovering and IsValidating flags and opens the configuration panel by sending a true
 * ConfigurationMessageObject. It also requests details for a clicked printer and opens a printer's
 * web page. When the panel closes, it refreshes the printer list if the IPv4-only setting no
 * longer matches the current filter state.
 */
using De.Lantavo.Common;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;

namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    /// ViewModel for the DORRELOR Printer Status Main view
    /// </summary>
    public class MainViewModel : MainViewModelBase
    {
        #region properties

        /// <summary>
        /// The <see cref="IsDiscovering" /> property's name.
        /// </summary>
        public const string IsDiscoveringPropertyName = "IsDiscovering";

        /// <summary>
        /// A copy of the manager's discovery flag for binding, updated from the manager's
        /// PropertyChanged event.
        /// </summary>
        private bool _isDiscovering;

        /// <summary>
        /// Sets and gets the IsDiscovering property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool IsDiscovering
        {
            get
            {
                return _isDiscovering;
            }

            private set
            {
                _isDiscovering = value;
                RaisePropertyChanged(IsDiscoveringPropertyName);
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

            private set
            {
                _isValidating = value;
                RaisePropertyChanged(IsValidatingPropertyName);
            }
        }

        #endregion

        #region commands

        private RelayCommand<DorrelorPrinter> _getPrinterDetailCommand;
        private RelayCommand _configurationCommand;
        private RelayCommand<string> _launchPrintNetCommand;

        #endregion

        #region commands getter

        public RelayCommand<DorrelorPrinter> GetPrinterDetailCommand
        {
            get
            {
                // Marks the printer as selected before asking the manager for its details.
                // Failures are traced, so the command does not throw.
                return _getPrinterDetailCommand ?? (_getPrinterDetailCommand = new RelayCommand<DorrelorPrinter>(
                    printer =>
                    {
                        try
                        {
                            SelectedDorrelorPrinter = printer;
                            _printerManager.GetPrinterDetail(printer);
                        }
                        catch (Exception e)
                        {
                            LantavoTracer.TraceException(e);
                        }
                    }));
            }
        }

        public RelayCommand ConfigurationCommand
        {
            get
            {
                return _configurationCommand ?? (_configurationCommand = new RelayCommand(
                   () =>
                   {
                       try
                       {
                           // ConfigurationViewModel loads the current settings on this message,
                           // while DorrelorPrinterManager ignores the true value and acts only on
                           // false.
                           Messenger.Default.Send<ConfigurationMessageObject>(new ConfigurationMessageObject(true));
                       }
                       catch (Exception e)
                       {
                           LantavoTracer.TraceException(e);
                       }
                   }));
            }
        }

        /// <summary>
        /// Launch printnet status web page
        /// </summary>
        public RelayCommand<string> LaunchPrintNetCommand
        {
            get
            {
                // The command parameter is passed straight to OpenBrowser as the address to open.
                return _launchPrintNetCommand ?? (_launchPrintNetCommand = new RelayCommand<string>((x) =>
                {
                    OpenBrowser(x);
                }));
            }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel(DorrelorPrinterManager printerManager) : base(printerManager)
        {
            // Subscribes first and then copies the current flags, so the view starts with the
            // manager's present state.
            _printerManager.PropertyChanged += PrinterManager_PropertyChanged;
            Messenger.Default.Register<ConfigurationMessageObject>(this, new Action<ConfigurationMessageObject>(HandleConfigurationMessage));
            IsDiscovering = _printerManager.IsDiscovering;
            IsValidating = _printerManager.IsValidating;
        }
        #endregion

        #region EventHandler

        private void PrinterManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // The case labels are this class's constants, so forwarding works only while
                    // the manager's properties carry the same names.
                    case (IsDiscoveringPropertyName):
                        {
                            IsDiscovering = _printerManager.IsDiscovering;
                            break;
                        }
                    case (IsValidatingPropertyName):
                        {
                            IsValidating = _printerManager.IsValidating;
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region Destructor

        public override void Cleanup()
        {
            // Base cleanup runs first. The null check guards the manager field before the handler
            // is detached.
            base.Cleanup();
            if (_printerManager != null)
            {
                _printerManager.PropertyChanged -= PrinterManager_PropertyChanged;
            }
        }

        #endregion

        #region private methods

        private void OpenBrowser(string url)
        {
            // On .NET Framework, Process.Start with a single string goes through the shell, so a
            // web address opens in the default browser.
            System.Diagnostics.Process.Start(url);
        }

        #endregion      

        #region Handle Message

        private void HandleConfigurationMessage(ConfigurationMessageObject obj)
        {
            try
            {
                // Only the closing message matters, and the list is rebuilt only when the filter
                // state differs from the IPv4Only setting. A list still filtered after IPv4Only
                // was turned off is refreshed, while an unchanged setting keeps the list as it is.
                if (!obj.IsInConfiguration && _listIsFiltered != _printerManager.CurrentSettings.IPv4Only)
                {
                    RefreshDorrelorPrinters();                  
                }
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e);
            }
        }

        #endregion
    }
}
