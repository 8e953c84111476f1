/*
 * Holds the state of one printer as bindable properties: identity (title, address, serial number,
 * three version strings, MAC address), two image strings, an agent object, media and quantity for
 * five rolls, quantity and text for four toners, three typed counters plus a total run value, busy
 * and status texts, an error code, liveness flags, and the current and pending jobs. Each setter
 * compares the new value with the stored one and raises change notification through the inherited
 * ObservableObject only when they differ. The class fetches and parses nothing itself; whatever
 * code assigns the properties fixes their format.
 */
using System.Collections.ObjectModel;
using De.Lantavo.BroadcastSearch;

namespace De.Lantavo.DorrelorStatus
{
    /// <summary>
    /// Has no constructor, so every field starts at its default: all strings, both byte arrays, the
    /// agent and the pending-job collection are null, and IsRefreshing is false, until some other
    /// code assigns them.
    /// </summary>
    public class DorrelorPrinter : ObservableObject
    {
        #region PrinterTitle

        /// <summary>
        /// Name passed when PrinterTitle changes; its text equals the property name, which is the
        /// name a WPF binding on PrinterTitle matches. Being protected, it is also available to
        /// subclasses.
        /// </summary>
        protected const string PrinterTitleProperty = "PrinterTitle";
        private string _printerTitle;

        public string PrinterTitle
        {
            get { return _printerTitle; }
            set
            {
                // String != compares contents ordinally, not references: assigning "Plotter A"
                // while "Plotter A" is stored leaves the field as is and raises nothing, while
                // "plotter a" counts as a change.
                if (_printerTitle != value)
                {
                    // The field is written before the event fires, so any handler that reads
                    // PrinterTitle during notification already gets the new text.
                    _printerTitle = value;
                    RaisePropertyChanged(PrinterTitleProperty);
                }
            }
        }

        #endregion

        #region IPAddress

        protected const string IPAddressProperty = "IPAddress";
        private string _ipAddress;

        /// <summary>
        /// Kept as text, not as a parsed address: nothing here checks that the value is a valid
        /// IPv4 or IPv6 address, and null or an empty string is stored like any other value.
        /// </summary>
        public string IPAddress
        {
            get { return _ipAddress; }
            set
            {
                if (_ipAddress != value)
                {
                    _ipAddress = value;
                    // Notification goes out under the constant's text, IPAddress, the same as the
                    // property name.
                    RaisePropertyChanged(IPAddressProperty);
                }
            }
        }

        #endregion

        #region SerialNumber

        protected const string SerialNumberProperty = "SerialNumber";
        private string _serialNumber;

        /// <summary>
        /// Serial number as text; leading zeros or letters survive because nothing converts it to a
        /// number.
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (_serialNumber != value)
                {
                    _serialNumber = value;
                    RaisePropertyChanged(SerialNumberProperty);
                }
            }
        }

        #endregion

        #region SoftwareVersion

        /// <summary>
        /// The software, firmware and scanner version properties share one shape: a string field,
        /// an ordinal text comparison in the setter, and a notification under a constant equal to
        /// the property name.
        /// </summary>
        protected const string SoftwareVersionProperty = "SoftwareVersion";
        private string _softwareVersion;

        public string SoftwareVersion
        {
            get { return _softwareVersion; }
            set
            {
                if (_softwareVersion != value)
                {
                    _softwareVersion = value;
                    RaisePropertyChanged(SoftwareVersionProperty);
                }
            }
        }

        #endregion

        #region FirmwareVersion

        protected const string FirmwareVersionProperty = "FirmwareVersion";
        private string _firmwareVersion;

        /// <summary>
        /// Independent of SoftwareVersion: assigning one version never raises a notification for
        /// another.
        /// </summary>
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set
            {
                if (_firmwareVersion != value)
                {
                    _firmwareVersion = value;
                    RaisePropertyChanged(FirmwareVersionProperty);
                }
            }
        }

        #endregion

        #region ScannerVersion

        protected const string ScannerVersionProperty = "ScannerVersion";
        private string _scannerVersion;

        public string ScannerVersion
        {
            get { return _scannerVersion; }
            set
            {
                if (_scannerVersion != value)
                {
                    _scannerVersion = value;
                    RaisePropertyChanged(ScannerVersionProperty);
                }
            }
        }

        #endregion

        #region MACAddress

        protected const string MACAddressProperty = "MACAddress";
        /// <summary>
        /// Stored as raw bytes rather than formatted text, so turning it into a readable form is
        /// left to whoever reads or binds it.
        /// </summary>
        private byte[] _macAddress;

        public byte[] MACAddress
        {
            // Returns the stored array itself; a caller that edits its elements changes this
            // printer's MAC value without going through the setter, so no notification is raised.
            get { return _macAddress; }
            set
            {
                // For arrays, != compares references: assigning a new array holding the same bytes
                // counts as a change and raises the event, and assigning the very same array
                // instance raises nothing.
                if (_macAddress != value)
                {
                    _macAddress = value;
                    RaisePropertyChanged(MACAddressProperty);
                }
            }
        }

        #endregion

        #region URL

        protected const string URLProperty = "URL";
        private string _url;

        /// <summary>
        /// Text value backed by _url; repeats are suppressed by the same ordinal comparison as the
        /// other string properties.
        /// </summary>
        public string PrintNetUrl
        {
            get { return _url; }
            set
            {
                if (_url != value)
                {
                    _url = value;
                    RaisePropertyChanged(URLProperty, "PrintNetUrl");
                }
            }
        }

        #endregion

        #region ImageSource

        protected const string ImageSourceProperty = "ImageSource";
        private string _imageSource;

        /// <summary>
        /// A path or URI as a string, not an image object; a WPF binding to an Image source can
        /// convert such a string into an image through the framework's built-in type converter.
        /// </summary>
        public string ImageSource
        {
            get { return _imageSource; }
            set
            {
                if (_imageSource != value)
                {
                    _imageSource = value;
                    RaisePropertyChanged(ImageSourceProperty);
                }
            }
        }

        #endregion

        #region BigImageSource

        protected const string BigImageSourceProperty = "BigImageSource";
        private string _bigImageSource;

        /// <summary>
        /// A second, independent image string; setting BigImageSource raises nothing for
        /// ImageSource and the reverse.
        /// </summary>
        public string BigImageSource
        {
            get { return _bigImageSource; }
            set
            {
                if (_bigImageSource != value)
                {
                    _bigImageSource = value;
                    RaisePropertyChanged(BigImageSourceProperty);
                }
            }
        }

        #endregion

        #region DorrelorAgent

        protected const string DorrelorAgentProperty = "DorrelorAgent";
        private LantavoDorrelorAgent _dorrelorAgent;

        /// <summary>
        /// Reference to an agent object from the BroadcastSearch namespace. The setter compares
        /// references, so only a different instance notifies; state changed inside the same agent
        /// raises nothing under DorrelorAgent.
        /// </summary>
        public LantavoDorrelorAgent DorrelorAgent
        {
            get { return _dorrelorAgent; }
            set
            {
                if (_dorrelorAgent != value)
                {
                    _dorrelorAgent = value;
                    RaisePropertyChanged(DorrelorAgentProperty);
                }
            }
        }

        #endregion

        #region LastUpdated

        protected const string LastUpdatedProperty = "LastUpdated";
        private string _lastUpdated;

        /// <summary>
        /// Timestamp kept as preformatted text, not a DateTime: the setter sees a change only when
        /// the text differs, so two updates that produce the same string raise only one
        /// notification.
        /// </summary>
        public string LastUpdated
        {
            get { return _lastUpdated; }
            set
            {
                if (_lastUpdated != value)
                {
                    _lastUpdated = value;
                    RaisePropertyChanged(LastUpdatedProperty);
                }
            }
        }

        #endregion

        #region IsFiltered

        protected const string IsFilteredProperty = "IsFiltered";
        private string _isFiltered;

        /// <summary>
        /// A string, not a bool, so its values are whatever text the assigning code uses and the
        /// comparison is ordinal: "True" followed by "true" counts as a change and notifies.
        /// </summary>
        public string IsFiltered
        {
            get { return _isFiltered; }
            set
            {
                if (_isFiltered != value)
                {
                    _isFiltered = value;
                    RaisePropertyChanged(IsFilteredProperty);
                }
            }
        }

        #endregion

        #region Roll1Media

        /// <summary>
        /// Rolls 1 to 5 each have a media string and a quantity string; every pair is independent,
        /// and each setter skips an assignment equal to the stored text.
        /// </summary>
        protected const string Roll1MediaProperty = "Roll1Media";
        private string _roll1Media;

        public string Roll1Media
        {
            get { return _roll1Media; }
            set
            {
                if (_roll1Media != value)
                {
                    _roll1Media = value;
                    RaisePropertyChanged(Roll1MediaProperty);
                }
            }
        }

        #endregion

        #region Roll1Quantity

        protected const string Roll1QuantityProperty = "Roll1Quantity";
        private string _roll1Quantity;

        /// <summary>
        /// Quantity is text, so any unit or formatting is part of the value: replacing "10" with
        /// "10.0" counts as a change even though the numbers match.
        /// </summary>
        public string Roll1Quantity
        {
            get { return _roll1Quantity; }
            set
            {
                if (_roll1Quantity != value)
                {
                    _roll1Quantity = value;
                    RaisePropertyChanged(Roll1QuantityProperty);
                }
            }
        }

        #endregion

        #region Roll2Media

        protected const string Roll2MediaProperty = "Roll2Media";
        private string _roll2Media;

        /// <summary>
        /// Roll 2 repeats roll 1's pattern; setting Roll2Media leaves Roll2Quantity untouched, so
        /// the two can hold values from different readings if only one is assigned.
        /// </summary>
        public string Roll2Media
        {
            get { return _roll2Media; }
            set
            {
                if (_roll2Media != value)
                {
                    _roll2Media = value;
                    RaisePropertyChanged(Roll2MediaProperty);
                }
            }
        }

        #endregion

        #region Roll2Quantity

        protected const string Roll2QuantityProperty = "Roll2Quantity";
        private string _roll2Quantity;

        public string Roll2Quantity
        {
            get { return _roll2Quantity; }
            set
            {
                if (_roll2Quantity != value)
                {
                    _roll2Quantity = value;
                    RaisePropertyChanged(Roll2QuantityProperty);
                }
            }
        }

        #endregion

        #region Roll3Media

        protected const string Roll3MediaProperty = "Roll3Media";
        private string _roll3Media;

        /// <summary>
        /// Roll 3 media, stored and compared exactly as the other roll strings.
        /// </summary>
        public string Roll3Media
        {
            get { return _roll3Media; }
            set
            {
                if (_roll3Media != value)
                {
                    _roll3Media = value;
                    RaisePropertyChanged(Roll3MediaProperty);
                }
            }
        }

        #endregion

        #region Roll3Quantity

        protected const string Roll3QuantityProperty = "Roll3Quantity";
        private string _roll3Quantity;

        /// <summary>
        /// Roll 3 quantity; an empty string and null are different values here, so switching
        /// between them counts as a change.
        /// </summary>
        public string Roll3Quantity
        {
            get { return _roll3Quantity; }
            set
            {
                if (_roll3Quantity != value)
                {
                    _roll3Quantity = value;
                    RaisePropertyChanged(Roll3QuantityProperty);
                }
            }
        }

        #endregion

        #region Roll4Media

        protected const string Roll4MediaProperty = "Roll4Media";
        private string _roll4Media;

        /// <summary>
        /// Roll 4 media; before any assignment the getter returns null, not an empty string.
        /// </summary>
        public string Roll4Media
        {
            get { return _roll4Media; }
            set
            {
                if (_roll4Media != value)
                {
                    _roll4Media = value;
                    RaisePropertyChanged(Roll4MediaProperty);
                }
            }
        }

        #endregion

        #region Roll4Quantity

        protected const string Roll4QuantityProperty = "Roll4Quantity";
        private string _roll4Quantity;

        public string Roll4Quantity
        {
            get { return _roll4Quantity; }
            set
            {
                if (_roll4Quantity != value)
                {
                    _roll4Quantity = value;
                    RaisePropertyChanged(Roll4QuantityProperty);
                }
            }
        }

        #endregion

        #region Roll5Media

        protected const string Roll5MediaProperty = "Roll5Media";
        private string _roll5Media;

        /// <summary>
        /// Roll 5 is the last slot: the class holds exactly five rolls as separate members, with no
        /// roll collection.
        /// </summary>
        public string Roll5Media
        {
            get { return _roll5Media; }
            set
            {
                if (_roll5Media != value)
                {
                    _roll5Media = value;
                    RaisePropertyChanged(Roll5MediaProperty);
                }
            }
        }

        #endregion

        #region Roll5Quantity

        protected const string Roll5QuantityProperty = "Roll5Quantity";
        private string _roll5Quantity;

        /// <summary>
        /// Roll 5 quantity, a string like the other four quantities.
        /// </summary>
        public string Roll5Quantity
        {
            get { return _roll5Quantity; }
            set
            {
                if (_roll5Quantity != value)
                {
                    _roll5Quantity = value;
                    RaisePropertyChanged(Roll5QuantityProperty);
                }
            }
        }

        #endregion

        #region TonerKQuantity

        /// <summary>
        /// Each of the four toners, K, C, M and Y, pairs a quantity string with a separate text
        /// string; the class does not derive one from the other, so they stay in step only if both
        /// are assigned.
        /// </summary>
        protected const string TonerKQuantityProperty = "TonerKQuantity";
        private string _tonerKQuantity;

        public string TonerKQuantity
        {
            get { return _tonerKQuantity; }
            set
            {
                if (_tonerKQuantity != value)
                {
                    _tonerKQuantity = value;
                    RaisePropertyChanged(TonerKQuantityProperty);
                }
            }
        }

        #endregion

        #region TonerKText

        protected const string TonerKTextProperty = "TonerKText";
        private string _tonerKText;

        /// <summary>
        /// Free text beside TonerKQuantity; changing the quantity alone leaves this text as it was.
        /// </summary>
        public string TonerKText
        {
            get { return _tonerKText; }
            set
            {
                if (_tonerKText != value)
                {
                    _tonerKText = value;
                    RaisePropertyChanged(TonerKTextProperty);
                }
            }
        }

        #endregion

        #region TonerCQuantity

        protected const string TonerCQuantityProperty = "TonerCQuantity";
        private string _tonerCQuantity;

        /// <summary>
        /// TonerC quantity, text-valued and compared ordinally like TonerK's.
        /// </summary>
        public string TonerCQuantity
        {
            get { return _tonerCQuantity; }
            set
            {
                if (_tonerCQuantity != value)
                {
                    _tonerCQuantity = value;
                    RaisePropertyChanged(TonerCQuantityProperty);
                }
            }
        }

        #endregion

        #region TonerCText

        protected const string TonerCTextProperty = "TonerCText";
        private string _tonerCText;

        /// <summary>
        /// Text for toner C, independent of TonerCQuantity.
        /// </summary>
        public string TonerCText
        {
            get { return _tonerCText; }
            set
            {
                if (_tonerCText != value)
                {
                    _tonerCText = value;
                    RaisePropertyChanged(TonerCTextProperty);
                }
            }
        }

        #endregion

        #region TonerMQuantity

        protected const string TonerMQuantityProperty = "TonerMQuantity";
        private string _tonerMQuantity;

        /// <summary>
        /// TonerM quantity; null is a legal stored value and is what the getter returns before any
        /// assignment.
        /// </summary>
        public string TonerMQuantity
        {
            get { return _tonerMQuantity; }
            set
            {
                if (_tonerMQuantity != value)
                {
                    _tonerMQuantity = value;
                    RaisePropertyChanged(TonerMQuantityProperty);
                }
            }
        }

        #endregion

        #region TonerMText

        protected const string TonerMTextProperty = "TonerMText";
        private string _tonerMText;

        /// <summary>
        /// Text for toner M.
        /// </summary>
        public string TonerMText
        {
            get { return _tonerMText; }
            set
            {
                if (_tonerMText != value)
                {
                    _tonerMText = value;
                    RaisePropertyChanged(TonerMTextProperty);
                }
            }
        }

        #endregion

        #region TonerYQuantity

        protected const string TonerYQuantityProperty = "TonerYQuantity";
        private string _tonerYQuantity;

        /// <summary>
        /// TonerY quantity, the last of the four toner slots; there is no toner collection, only
        /// these fixed members.
        /// </summary>
        public string TonerYQuantity
        {
            get { return _tonerYQuantity; }
            set
            {
                if (_tonerYQuantity != value)
                {
                    _tonerYQuantity = value;
                    RaisePropertyChanged(TonerYQuantityProperty);
                }
            }
        }

        #endregion

        #region TonerYText

        protected const string TonerYTextProperty = "TonerYText";
        private string _tonerYText;

        /// <summary>
        /// Text for toner Y, independent of its quantity.
        /// </summary>
        public string TonerYText
        {
            get { return _tonerYText; }
            set
            {
                if (_tonerYText != value)
                {
                    _tonerYText = value;
                    RaisePropertyChanged(TonerYTextProperty);
                }
            }
        }

        #endregion

        #region CounterAValue

        /// <summary>
        /// Counters A, B and C each pair a value string with a type string; the class stores both
        /// as given and never relates them, so a type describes its value only if both are assigned
        /// together.
        /// </summary>
        protected const string CounterAValueProperty = "CounterAValue";
        private string _counterAValue;

        public string CounterAValue
        {
            get { return _counterAValue; }
            set
            {
                if (_counterAValue != value)
                {
                    _counterAValue = value;
                    // Raised under the constant, whose text equals the property name; all six
                    // counter setters pass their own constant.
                    RaisePropertyChanged(CounterAValueProperty);
                }
            }
        }

        #endregion

        #region CounterAType

        protected const string CounterATypeProperty = "CounterAType";
        private string _counterAType;

        /// <summary>
        /// Type string for counter A; changing it raises no notification for CounterAValue.
        /// </summary>
        public string CounterAType
        {
            get { return _counterAType; }
            set
            {
                if (_counterAType != value)
                {
                    _counterAType = value;
                    RaisePropertyChanged(CounterATypeProperty);
                }
            }
        }

        #endregion

        #region CounterBValue

        protected const string CounterBValueProperty = "CounterBValue";
        private string _counterBValue;

        /// <summary>
        /// Counter B value as text; "1200" and "1,200" are different strings and count as a change.
        /// </summary>
        public string CounterBValue
        {
            get { return _counterBValue; }
            set
            {
                if (_counterBValue != value)
                {
                    _counterBValue = value;
                    RaisePropertyChanged(CounterBValueProperty);
                }
            }
        }

        #endregion

        #region CounterBType

        protected const string CounterBTypeProperty = "CounterBType";
        private string _counterBType;

        public string CounterBType
        {
            get { return _counterBType; }
            set
            {
                if (_counterBType != value)
                {
                    _counterBType = value;
                    RaisePropertyChanged(CounterBTypeProperty);
                }
            }
        }

        #endregion

        #region CounterCValue

        protected const string CounterCValueProperty = "CounterCValue";
        private string _counterCValue;

        /// <summary>
        /// Counter C value, text like the others.
        /// </summary>
        public string CounterCValue
        {
            get { return _counterCValue; }
            set
            {
                if (_counterCValue != value)
                {
                    _counterCValue = value;
                    RaisePropertyChanged(CounterCValueProperty);
                }
            }
        }

        #endregion

        #region CounterCType

        protected const string CounterCTypeProperty = "CounterCType";
        private string _counterCType;

        /// <summary>
        /// Type string for counter C.
        /// </summary>
        public string CounterCType
        {
            get { return _counterCType; }
            set
            {
                if (_counterCType != value)
                {
                    _counterCType = value;
                    RaisePropertyChanged(CounterCTypeProperty);
                }
            }
        }

        #endregion

        #region TotalRunValue

        protected const string TotalRunValueProperty = "TotalRunValue";
        private string _totalRunValue;

        /// <summary>
        /// A separate total, not computed from counters A to C; it changes only when assigned, so
        /// it can differ from their sum.
        /// </summary>
        public string TotalRunValue
        {
            get { return _totalRunValue; }
            set
            {
                if (_totalRunValue != value)
                {
                    _totalRunValue = value;
                    RaisePropertyChanged(TotalRunValueProperty);
                }
            }
        }

        #endregion

        #region BusyMessage

        protected const string BusyMessageProperty = "BusyMessage";
        private string _busyMessage;

        /// <summary>
        /// Busy text held per printer; like the other strings it notifies only when the text
        /// differs.
        /// </summary>
        public string BusyMessage
        {
            get { return _busyMessage; }
            set
            {
                if (_busyMessage != value)
                {
                    _busyMessage = value;
                    RaisePropertyChanged(BusyMessageProperty);
                }
            }
        }

        #endregion

        #region StatusMessage

        protected const string StatusMessageProperty = "StatusMessage";
        private string _statusMessage;

        /// <summary>
        /// Status text, separate from StatusIndicator: setting one raises only its own name, so
        /// each must be assigned for both to change.
        /// </summary>
        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                if (_statusMessage != value)
                {
                    _statusMessage = value;
                    RaisePropertyChanged(StatusMessageProperty);
                }
            }
        }

        #endregion

        #region StatusIndicator

        protected const string StatusIndicatorProperty = "StatusIndicator";
        private string _statusIndicator;

        /// <summary>
        /// Indicator kept as a string, not an enum, so any value the assigning code picks is
        /// accepted and compared as text.
        /// </summary>
        public string StatusIndicator
        {
            get { return _statusIndicator; }
            set
            {
                if (_statusIndicator != value)
                {
                    _statusIndicator = value;
                    RaisePropertyChanged(StatusIndicatorProperty);
                }
            }
        }

        #endregion

        #region ErrorCode

        protected const string ErrorCodeProperty = "ErrorCode";
        private byte[] _errorCode;
        /// <summary>
        /// Raw error bytes, compared by reference like MACAddress: a new array with the same bytes
        /// notifies, null replacing a stored array notifies, and null over null does not.
        /// </summary>
        public byte[] ErrorCode
        {
            // Returns the stored array itself, so edits to its elements bypass the setter.
            get { return _errorCode; }
            set
            {
                if (_errorCode != value)
                {
                    _errorCode = value;
                    RaisePropertyChanged(ErrorCodeProperty);
                }
            }
        }

        #endregion

        #region IsAlive

        protected const string IsAliveProperty = "IsAlive";
        private string _isAlive;

        /// <summary>
        /// Liveness flag kept as text; values are compared ordinally, so differing case or spacing
        /// counts as a change.
        /// </summary>
        public string IsAlive
        {
            get { return _isAlive; }
            set
            {
                if (_isAlive != value)
                {
                    _isAlive = value;
                    RaisePropertyChanged(IsAliveProperty);
                }
            }
        }

        #endregion

        #region IsResponding

        protected const string IsRespondingProperty = "IsResponding";
        private string _isResponding;

        /// <summary>
        /// Separate from IsAlive; the two strings are set and notified independently, so they can
        /// disagree.
        /// </summary>
        public string IsResponding
        {
            get { return _isResponding; }
            set
            {
                if (_isResponding != value)
                {
                    _isResponding = value;
                    RaisePropertyChanged(IsRespondingProperty);
                }
            }
        }

        #endregion

        #region IsRefreshing

        protected const string IsRefreshingProperty = "IsRefreshing";
        private bool _isRefreshing;

        /// <summary>
        /// The only bool among the flags; bool != compares values, so starting from false, setting
        /// true twice notifies once, and true, false, true notifies three times.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                if (_isRefreshing != value)
                {
                    _isRefreshing = value;
                    RaisePropertyChanged(IsRefreshingProperty);
                }
            }
        }

        #endregion

        #region CurrentJob

        protected const string CurrentJobProperty = "CurrentJob";
        private string _currentJob;

        /// <summary>
        /// Current job as a single string, while pending jobs are held in a collection of
        /// DorrelorPendingJob items.
        /// </summary>
        public string CurrentJob
        {
            get { return _currentJob; }
            set
            {
                if (_currentJob != value)
                {
                    _currentJob = value;
                    RaisePropertyChanged(CurrentJobProperty);
                }
            }
        }

        #endregion

        #region PendingJobs

        protected const string PendingJobsProperty = "PendingJobs";
        /// <summary>
        /// Holds a reference to a collection, and the setter notifies only when a different
        /// collection is assigned; adding or removing items in the existing one raises
        /// ObservableCollection's own CollectionChanged event instead, which list controls bound to
        /// it listen for.
        /// </summary>
        private ObservableCollection<DorrelorPendingJob> _dorrelorPendingJob;

        /// <summary>
        /// Null until assigned, since nothing creates the collection here; code that adds jobs must
        /// assign a collection first.
        /// </summary>
        public ObservableCollection<DorrelorPendingJob> DorrelorPendingJobs
        {
            get { return _dorrelorPendingJob; }
            set
            {
                if (_dorrelorPendingJob != value)
                {
                    _dorrelorPendingJob = value;
                    RaisePropertyChanged("DorrelorPendingJobs");
                }
            }
        }

        #endregion

            #region IpAddressOrHostname

        protected const string IpAddressOrHostnameProperty = "IpAddressOrHostname";
        private string _ipAddressOrHostname;

        /// <summary>The address or host name as entered for a custom printer.</summary>
        public string IpAddressOrHostname
        {
            get { return _ipAddressOrHostname; }
            set
            {
                if (_ipAddressOrHostname != value)
                {
                    _ipAddressOrHostname = value;
                    RaisePropertyChanged(IpAddressOrHostnameProperty);
                }
            }
        }

        #endregion

        #region PrinterModel

        protected const string PrinterModelProperty = "PrinterModel";
        private string _printerModel;

        public string PrinterModel
        {
            get { return _printerModel; }
            set
            {
                if (_printerModel != value)
                {
                    _printerModel = value;
                    RaisePropertyChanged(PrinterModelProperty);
                }
            }
        }

        #endregion

        /// <summary>A details request is running while the busy message is set.</summary>
        public bool IsBusy
        {
            get { return BusyMessage != null; }
        }

    }
}
