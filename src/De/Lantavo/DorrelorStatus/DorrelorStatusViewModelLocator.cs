/*
 * Serves the main and configuration view models as lazily created singletons that share one
 * DorrelorPrinterManager. The instance properties return the static ones, giving the same objects to
 * code that binds to a locator instance. The Clear methods call Cleanup and drop a view model, so
 * the next access builds a new one. The manager itself is kept and reused by every view model
 * created later.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.DorrelorStatus;
using GalaSoft.MvvmLight;


namespace De.Lantavo.DorrelorStatus
{
    public class DorrelorStatusViewModelLocator
    {
        //// core backend manager
        private static DorrelorPrinterManager _printerManager;
        /// <summary>
        /// This lock covers only the creation of the manager, not the creation of the view models.
        /// </summary>
        private static object _printerManagerLock = new object();

        #region mainviewmodel

        private static MainViewModel _mainViewModel;

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public static MainViewModel MainViewModelStatic
        {
            get
            {
                // The view model is created on first access. Later reads return the same instance
                // until ClearMainViewModel runs.
                if (_mainViewModel == null)
                {
                    CreateMainViewModel();
                }
                return _mainViewModel;
            }
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel MainViewModel
        {
            get
            {
                return DorrelorStatusViewModelLocator.MainViewModelStatic;
            }
        }

        /// <summary>
        /// After this call, MainViewModelStatic builds a fresh view model bound to the same
        /// manager.
        /// </summary>
        public static void ClearMainViewModel()
        {
            if (_mainViewModel != null)
            {
                _mainViewModel.Cleanup();
                _mainViewModel = null;
            }
        }

        /// <summary>
        /// Provides a deterministic way to create the MainViewModel instance in the
        /// locator registry.
        /// </summary>
        public static void CreateMainViewModel()
        {
            // The manager is created first because both view models receive it in their
            // constructors.
            CreatePrinterManager();

            if (_mainViewModel == null)
            {
                _mainViewModel = new MainViewModel(_printerManager);
            }
        }

        #endregion

        #region configurationviewmodel

        private static ConfigurationViewModel _configurationViewModel;

        /// <summary>
        /// Gets the Configuration property.
        /// </summary>
        public static ConfigurationViewModel ConfigurationViewModelStatic
        {
            get
            {
                if (_configurationViewModel == null)
                {
                    CreateConfigurationViewModel();
                }
                return _configurationViewModel;
            }
        }

        /// <summary>
        /// Gets the Configuration property.
        /// </summary>
        public ConfigurationViewModel ConfigurationViewModel
        {
            get
            {
                return DorrelorStatusViewModelLocator.ConfigurationViewModelStatic;
            }
        }

        public static void ClearConfigurationViewModel()
        {
            if (_configurationViewModel != null)
            {
                _configurationViewModel.Cleanup();
                _configurationViewModel = null;
            }
        }

        /// <summary>
        /// Provides a deterministic way to create the ConfigurationViewModel instance in the
        /// locator registry.
        /// </summary>
        public static void CreateConfigurationViewModel()
        {
            // If the manager could not be built, _printerManager is still null here, and the
            // ConfigurationViewModel constructor throws ArgumentNullException.
            CreatePrinterManager();

            if (_configurationViewModel == null)
            {
                _configurationViewModel = new ConfigurationViewModel(_printerManager);
            }
        }

        #endregion

        /// <summary>
        /// Provides a method to create the printer manager
        /// </summary>
        private static void CreatePrinterManager()
        {
            lock (_printerManagerLock)
            {
                // Check if the printer manager has already been created.
                if (_printerManager == null)
                {
                    try
                    {
                        // A failing constructor is only traced. The field stays null, so the next
                        // view model request tries to build the manager again.
                        _printerManager = new DorrelorPrinterManager();
                        LantavoTracer.TraceInfo("Printer manager created");
                    }
                    catch (System.Exception e)
                    {
                        LantavoTracer.TraceException(e);
                    }
                }
            }
        }

    }
}
