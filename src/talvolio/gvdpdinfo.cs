/*
 * Shares SNMP-read printer data between processes on one machine. A writer (MakeAvailable) creates
 * named global kernel objects and a 1 MiB memory-mapped file backed by a temp file, all named from
 * the data type and the agent, and serializes its Data there with BinaryFormatter under a mutex.
 * Readers (GetAvailable) open the same names and use a counting semaphore so the first reader
 * blocks the writer and the last one lets it go; when that fails they fall back to a direct
 * printer read or to defaults. Two manual-reset events form a request/complete handshake between
 * writer and readers. PreviousAccess and CheckAvailable resolve an agent's identity from those
 * temp files before a read.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace talvolio
{
    /// <summary>
    /// Base for the writer and reader sides: holds the agent, the name derived from it and the
    /// handles both sides open. The _good flags start false, and only GetAvailable sets them.
    /// </summary>
    public class Available<T>
    {
        protected De.Lantavo.BroadcastSearch.LantavoDorrelorAgent _agent = null;
        /// <summary>
        /// Stays null when the agent is null, so every kernel object name is then just its prefix.
        /// </summary>
        protected string _exportName;
        protected MemoryMappedFile _drarezoInfo;
        protected Semaphore _drarezoSemaphoreInfo;
        protected EventWaitHandle _drarezoClient;
        protected EventWaitHandle _drarezoServer;
        protected bool _goodServer;
        protected bool _goodClient;
        protected bool _goodSemaphore;

        public Mutex InfoMutex { get; set; }
        /// <summary>
        /// Tracks whether this instance believes it holds InfoMutex: it is set when the writer
        /// acquires the mutex and cleared after PutOut releases it.
        /// </summary>
        public bool ShadowInfoMutex { get; set; }

        protected Available(De.Lantavo.BroadcastSearch.LantavoDorrelorAgent vka)
        {
            _agent = vka;
            if (_agent != null)
            {
                _exportName = ExportName<T>.make(_agent);
            }
            _goodServer = false;
            _goodClient = false;
            _goodSemaphore = false;
        }

        /// <summary>
        /// Closes each handle and nulls its field, so a second call, such as MakeAvailable's
        /// finalizer after an explicit call, finds nothing left to close.
        /// </summary>
        public void Dispose()
        {
            if (_drarezoInfo != null) _drarezoInfo.Dispose();
            _drarezoInfo = null;
            if (InfoMutex != null) InfoMutex.Dispose();
            InfoMutex = null;
            if (_drarezoSemaphoreInfo != null) _drarezoSemaphoreInfo.Dispose();
            _drarezoSemaphoreInfo = null;
            if (_drarezoClient != null) _drarezoClient.Dispose();
            _drarezoClient = null;
            if (_drarezoServer != null) _drarezoServer.Dispose();
            _drarezoServer = null;
        }
    }

    /// <summary>
    /// Example: for type T and agent unique string U the full name is T's type name, "-", T's GUID,
    /// "-", U. partial() stops before U, so files for every agent of one type can be matched by
    /// prefix.
    /// </summary>
    public class ExportName<xType>
    {
        public static string make( De.Lantavo.BroadcastSearch.LantavoDorrelorAgent ka )
        {
            return typeof(xType).ToString() + "-" + typeof(xType).GUID.ToString() + "-" + ka.UniqueString();
        }
        public static string partial()
        {
            return typeof(xType).ToString() + "-" + typeof(xType).GUID.ToString() + "-";
        }
    }


    public class PreviousAccess<xType> where xType : SnmpRead, new()
    {
        /// <summary>
        /// Scans the temp folder for files a writer left behind (MakeAvailable backs its mapping
        /// with temp path plus export name) and matches one to the agent. Each candidate is
        /// deserialized before its name is checked, and the agent part of the file name is turned
        /// back into an id. With a known unique id the match is by id and the agent takes the
        /// cached IP; without one the match is by IP and the agent takes the id. The first match
        /// ends the scan.
        /// </summary>
        public static void Find( ref De.Lantavo.BroadcastSearch.LantavoDorrelorAgent ka, ref xType kxi )
        {
            DirectoryInfo dirInfo = new DirectoryInfo(Path.GetTempPath());
            foreach (FileInfo fileInfo in dirInfo.EnumerateFiles(ExportName<xType>.partial()+"*"))
            {
                xType v;
                using (FileStream stream = System.IO.File.Open(Path.GetTempPath()+ "\\" + fileInfo.Name, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    v = (xType)bf.Deserialize(stream);
                }
                byte[] id = De.Lantavo.BroadcastSearch.LantavoDorrelorAgent.GetIdFromIdString(fileInfo.Name.Replace(ExportName<xType>.partial(), ""));
                Byte[] unique = ka.GetUniqueId();
                if ( unique != null)
                {
                    if (unique.SequenceEqual(id))
                    {
                        ka.IpAddress = v.IpAddress;
                        // A caller passing null for kxi gets only the agent updated; otherwise kxi
                        // receives the cached object.
                        if (kxi == null) break;
                        kxi = v;
                        break;
                    }
                }
                else if (ka.IpAddress != null && v.IpAddress == ka.IpAddress)
                {
                    ka.SetUniqueId(id);
                    if (kxi == null) break;
                    kxi = v;
                    break;
                }
            }
        }
    }

    public class CheckAvailable<xType> where xType : SnmpRead, new()
    {
        protected string exportName;
        protected Mutex drarezoInfoMutex;
        public bool good = true;

        public CheckAvailable(ref De.Lantavo.BroadcastSearch.LantavoDorrelorAgent ka)
        {
            // An agent without a unique id is looked up on the network first, then in cached
            // files. ka is replaced by the result, which may be null, and the caller sees that
            // through ref.
            if (ka.GetUniqueId() == null)
            {
                var found = De.Lantavo.BroadcastSearch.LantavoAddressGetter.FindAgent(ka.IpAddress, ka.SnmpCommunity);
                if (found == null)
                {
                    xType kxi = null;
                    PreviousAccess<xType>.Find(ref ka, ref kxi); 
                    // Cached data from an earlier access may name the agent; without it the agent stays unknown.
                    if (ka.GetUniqueId() != null) found = ka;
                }
                ka = found;

            }
            if (ka == null)
            {
                good = false;
                return;
            }
            exportName = ExportName<xType>.make(ka);
            try
            {
                drarezoInfoMutex = Mutex.OpenExisting(@"Global\Mutex" + exportName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                good = false;
            }
            // The mutex is opened only as an existence test and closed at once; no wait is taken
            // on it.
            if (good)
            {
                drarezoInfoMutex.Close();
            }

        }
    }


    /// <summary>
    /// Writer side. Only the process whose constructor creates the mutex also creates the mapping
    /// and Data. A later MakeAvailable for the same name opens the existing events and semaphore
    /// but keeps _drarezoInfo null and Data unset.
    /// </summary>
    public class MakeAvailable<T> : Available<T> where T : new()
    {
        public T Data { get; set; }
        public Int64 Time { get; set; }

        public MakeAvailable(De.Lantavo.BroadcastSearch.LantavoDorrelorAgent ka) : base(ka)
        {
            FileStream mfl = null;
            try
            {

                // Every user gets full control of the events, mutex and semaphore, so processes
                // under other accounts can open them by name.
                var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                var eventsA = new EventWaitHandleSecurity();
                var ruleA = new EventWaitHandleAccessRule(everyone, EventWaitHandleRights.FullControl, AccessControlType.Allow);
                eventsA.AddAccessRule(ruleA);
                var eventsM = new MutexSecurity();
                var ruleM = new MutexAccessRule(everyone, MutexRights.FullControl, AccessControlType.Allow);
                eventsM.AddAccessRule(ruleM);
                var eventsS = new SemaphoreSecurity();
                var ruleS = new SemaphoreAccessRule(everyone, SemaphoreRights.FullControl, AccessControlType.Allow);
                eventsS.AddAccessRule(ruleS);

                bool created;
                bool createdNew;
                // With initiallyOwned true, the calling thread owns the mutex only if createdNew
                // is true. The first PutOut(false) is what releases that initial ownership.
                InfoMutex = new Mutex(true, @"Global\Mutex" + _exportName, out createdNew, eventsM);
                ShadowInfoMutex = true;
                // The semaphore starts at 15, with a maximum of 16. BringIn reads its count to
                // tell the first reader from the last.
                _drarezoSemaphoreInfo = new Semaphore(15, 16, @"Global\Semaphore" + _exportName, out created, eventsS);
                // Client starts unsignaled and Server starts signaled; WaitForUpdateRequest and
                // GetAvailable.WaitForUpdateComplete flip them in opposite order.
                _drarezoClient = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\Client" + _exportName, out created, eventsA);
                _drarezoServer = new EventWaitHandle(true, EventResetMode.ManualReset, @"Global\Server" + _exportName, out created, eventsA);

                if (createdNew)
                {
                    MemoryMappedFileSecurity mmfSecurity = new MemoryMappedFileSecurity();
                    // Others may only read the published data; only this writer changes it.
                    AccessRule<MemoryMappedFileRights> rule = new AccessRule<MemoryMappedFileRights>(everyone, MemoryMappedFileRights.Read, AccessControlType.Allow);
                    mmfSecurity.AddAccessRule(rule);

                    Data = new T();
                    mfl = System.IO.File.Open(Path.GetTempPath() + "\\" + _exportName, FileMode.OpenOrCreate);
                    // The mapping is 1048576 bytes (1 MiB), which caps the serialized Data. With
                    // leaveOpen false the mapping takes ownership of mfl.
                    _drarezoInfo = MemoryMappedFile.CreateFromFile(mfl, @"Global\" + _exportName, 1048576, MemoryMappedFileAccess.ReadWrite, mmfSecurity, HandleInheritability.None, false);
                    if (_drarezoInfo == null) Dispose();

                }
            }
            catch (Exception)
            {
                // mfl is disposed here only when no mapping took ownership of it.
                if (_drarezoInfo == null && mfl != null) mfl.Dispose();
                Dispose();
            }
            // Time 0 means nothing has been published yet; PutOut sets it to UTC ticks.
            Time = 0;
        }
        /// <summary>
        /// Dispose checks each handle for null, so running it here after an explicit call closes
        /// nothing twice.
        /// </summary>
        ~MakeAvailable()
        {
            Dispose();
        }

        /// <summary>
        /// Signals completion, then blocks until the next request. Setting Client releases readers
        /// waiting in WaitForUpdateComplete, and the writer then sleeps until a reader sets Server.
        /// Server is reset first so that a request left over from earlier does not end the wait at
        /// once.
        /// </summary>
        public void WaitForUpdateRequest()
        {
            _drarezoServer.Reset();
            _drarezoClient.Set();
            _drarezoServer.WaitOne();
        }

            /// <summary>
            /// Non-blocking variant. When no completion is showing (Client unset) and a request is
            /// pending (Server set), it takes the request and signals completion, so the requester
            /// stops waiting without a new PutOut.
            /// </summary>
            public void IgnoreUpdateRequest()
            {
                if (!_drarezoClient.WaitOne(0))
                {
                    if (_drarezoServer.WaitOne(0))
                    {
                        _drarezoServer.Reset();
                        _drarezoClient.Set();
                        return;
                    }
                }

            }
        

        /// <summary>
        /// Serializes Data over the start of the mapping under InfoMutex. Pass wait false only when
        /// the thread already owns the mutex, as right after creation, because ReleaseMutex throws
        /// otherwise. Readers hold the mutex while any of them is reading, so WaitOne here blocks
        /// until the last reader leaves.
        /// </summary>
        public void PutOut(bool wait = true)
        {
            if (wait)
            {
                InfoMutex.WaitOne(); 
                ShadowInfoMutex = true;
            }
            // Each write starts at offset 0. Bytes past the new length stay in place, but
            // BinaryFormatter stops reading at the end of its own graph.
            using (var drarezoViewStream = _drarezoInfo.CreateViewStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(drarezoViewStream, Data);
            }
            Time = DateTime.UtcNow.Ticks;
            InfoMutex.ReleaseMutex();
            ShadowInfoMutex = false;
        }

        public void Reclaim( De.Lantavo.BroadcastSearch.LantavoDorrelorAgent ka)
        {
        }
    }


    /// <summary>
    /// Reader side. The constructor only opens names a writer made; each missing one clears its
    /// flag, and the methods then skip whatever needs it. A null agent leaves all flags false, so
    /// BringIn goes straight to the fallback.
    /// </summary>
    public class GetAvailable<T> : Available<T> where T : SnmpRead, new()
    {
        public GetAvailable(De.Lantavo.BroadcastSearch.LantavoDorrelorAgent ka) : base(ka)
        {
            if (ka != null)
            {
                _goodServer = true;
                try
                {
                    _drarezoServer = EventWaitHandle.OpenExisting(@"Global\Server" + _exportName);
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    _goodServer = false;
                }

                _goodClient = true;
                try
                {
                    _drarezoClient = EventWaitHandle.OpenExisting(@"Global\Client" + _exportName);
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    _goodClient = false;
                }

                _goodSemaphore = true;
                try
                {
                    _drarezoSemaphoreInfo = Semaphore.OpenExisting(@"Global\Semaphore" + _exportName);
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    _goodSemaphore = false;

                }
                // The mutex and mapping are opened only when the semaphore exists, since BringIn
                // needs all three.
                if (_goodSemaphore)
                {
                    bool goodMutex = true;
                    try
                    {
                        InfoMutex = Mutex.OpenExisting(@"Global\Mutex" + _exportName);
                    }
                    catch (WaitHandleCannotBeOpenedException)
                    {
                        goodMutex = false;
                    }

                    if (goodMutex)
                    {
                        // Opened read-only, which matches the read-only rule the writer grants
                        // others.
                        _drarezoInfo = MemoryMappedFile.OpenExisting(@"Global\" + _exportName, MemoryMappedFileRights.Read);
                    }
                    // Without the mutex there is nothing to read; BringIn asks the printer instead.
                    _goodSemaphore = goodMutex;
                }
            }
        }

        /// <summary>
        /// Asks the writer for fresh data and blocks until it answers. Client is reset first so an
        /// older completion does not end the wait; then Server wakes the writer, whose next
        /// WaitForUpdateRequest or IgnoreUpdateRequest sets Client. Does nothing if either event is
        /// missing.
        /// </summary>
        public void WaitForUpdateComplete()
        {
            if (_goodClient && _goodServer) 
            {
            _drarezoClient.Reset();
            _drarezoServer.Set();
            _drarezoClient.WaitOne();
            }
        }

        /// <summary>
        /// Fills kxi from the shared mapping, else from a direct printer read, else from new T()
        /// with Default(). The semaphore count tracks readers: with k readers inside it stands at
        /// 15 - k.
        /// </summary>
        public void BringIn(ref T kxi)
        {
            if (_goodSemaphore)
            {
            bool reading = false;
            try
            {
                // Release returns the previous count. Example: with no readers the count is 15,
                // Release returns 15 (now 16), so this first reader takes InfoMutex and shuts out
                // PutOut. A second reader sees Release return 14 and skips the mutex.
                if (_drarezoSemaphoreInfo.Release() == 15) InfoMutex.WaitOne();
                // The two waits undo the Release and take one slot for this reader: 16 becomes 14
                // for the first reader, and 15 becomes 13 for a second.
                _drarezoSemaphoreInfo.WaitOne();
                _drarezoSemaphoreInfo.WaitOne();
                reading = true;
                using (MemoryMappedViewStream mmStream = _drarezoInfo.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
                {
                    IFormatter bf = new BinaryFormatter();
                    kxi = (T)bf.Deserialize(mmStream);
                }
                reading = false;
                // On leaving, the last reader has the count at 14, so Release returns 14 (now 15)
                // and it gives InfoMutex back. With two readers inside, Release returns 13 and the
                // mutex stays held.
                if (_drarezoSemaphoreInfo.Release() == 14) InfoMutex.ReleaseMutex();
                return;
            }
            catch (Exception)
            {
                // A read that fails leaves as a finished one does, so the writer and later readers go on.
                if (reading && _drarezoSemaphoreInfo.Release() == 14) InfoMutex.ReleaseMutex();
            }
            
            }
            // Reached when the shared mapping is not available or reading it failed.
            if (DrarezoPrinterInfo.ReadOnce(_agent, ref kxi))
            {
                 return;
            }
            {
                // Last resort: the type's built-in defaults.
                kxi = new T();
                kxi.Default();
            }
        }
    }

    /// <summary>
    /// [Serializable] is needed because these objects sit inside drarezoPdUiData's accounting
    /// graph, which BinaryFormatter writes.
    /// </summary>
    [Serializable]
    public class drarezoAccountingEntryElement
    {
        public string value;
        public byte[] clientAuthToken;
        public byte[] clientAuthSalt;
        public byte[] serverAuthSalt;

        /// <summary>
        /// Returns value, so a list of elements shows their values.
        /// </summary>
        public override string ToString()
        {
            return value;
        }

    }

    [Serializable]
    public class drarezoAccountingEntry
    {
        public int access;
        public string label;
        public string defaultValue;
        public int typeId;
        public drarezoAccountingEntryElement[] entryList;

    }

    [Serializable]
    public class drarezoAccountingInfo : SnmpRead
    {
        public drarezoAccountingEntry[] Entries;
        public bool printerDriverUnifiedAccounting;
        public bool clearAfterPrint;
        public bool ignoreRequiredMember;
        public byte[] sessionSalt;
        public Int64 saltTime;

        public override void Fill( Dart.Snmp.VariableList x )
        {
            DrarezoPrinterInfo.FillAccounting(this, x);
        }
        /// <summary>
        /// rootOid lies under 1.3.6.1.4.1, the SNMP private-enterprise subtree, so Read walks only
        /// that branch. The three empty entries let Default and the fillers index 0 to 2.
        /// TickTimeout is six times the SnmpRead default.
        /// </summary>
        public drarezoAccountingInfo()
        {
            rootOid = "1.3.6.1.4.1.21687.1";
            Entries = new drarezoAccountingEntry[3];
            Entries[0] = new drarezoAccountingEntry();
            Entries[1] = new drarezoAccountingEntry();
            Entries[2] = new drarezoAccountingEntry();
            TickTimeout = 600000000;
        }

        /// <summary>
        /// Only the first entry gets defaults; entries 1 and 2 keep a null label and value and
        /// access 0.
        /// </summary>
        public override void Default()
        {
            Entries[0].label = "User Name";
            Entries[0].defaultValue = "Jordan";
            Entries[0].access = 1;
        }
    }

    [Serializable]
    public class gvdintPreset
    {
        public string name;
        public int id;
        public uint index;

        public gvdintPreset()
        {
        }
        public gvdintPreset(string n, int d, uint i = 0)
        {
            name = n;
            id = d;
            index = i;
        }
        /// <summary>
        /// Copy constructor; a null source leaves name null and id and index at 0.
        /// </summary>
        public gvdintPreset(gvdintPreset v)
        {
            if (v != null)
            {
                name = v.name;
                id = v.id;
                index = v.index;
            }
        }
        /// <summary>
        /// Returns name, so lists show the preset's name.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }

    [Serializable]
    public class drarezoConfiguration
    {
        public string name;
        public string value;
        public uint index;

        public drarezoConfiguration()
        {
        }
        /// <summary>
        /// index is 0 when not given.
        /// </summary>
        public drarezoConfiguration(string n, string v, uint i = 0)
        {
            name = n;
            value = v;
            index = i;
        }
        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// Raises PropertyChanged only for name. widthum and lengthum are plain fields, so changing
    /// them raises nothing until AdjustName renames the size.
    /// </summary>
    [Serializable]
    public class drarezoPaperSize : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private string _name;
        public string name { 
            get
            {
                return _name;
            }
            // Raises the event only when the text changes. When the old name is null it always
            // raises, even if the new name is null too.
            set
            {
                if(_name != null)
                {
                    if (!_name.Equals(value))
                    {
                        _name = value;
                        OnPropertyChanged("name");
                    }
                }
                else
                {
                    _name = value;
                    OnPropertyChanged("name");
                }
            }
        }

        public uint widthum;
        public uint lengthum;
        public uint index;

        /// <summary>
        /// With width and length still 0, the default name is a "Custom" size of zero by zero.
        /// </summary>
        public drarezoPaperSize()
        {
            AdjustName();
        }
        /// <summary>
        /// The given name is kept, since AdjustName is not called; index is 0xffffffff when
        /// omitted.
        /// </summary>
        public drarezoPaperSize(string n, uint w, uint l, uint i = 0xffffffff)
        {
            name = n;
            widthum = w;
            lengthum = l;
            index = i;
        }
        /// <summary>
        /// Dividing by 1000.0 gives the value FromStandardRounded takes. For A4, 210000 by 297000
        /// gives 210 and 297, placed around the separator as {1}{0}{2}.
        /// </summary>
        public void AdjustName()
        {
            name = De.Lantavo.Common.Localization.LantavoLocalization.Format("Custom {1}{0}{2}", De.Lantavo.Common.Localization.LantavoConversionTools.SizeStringSeparatorString,
                 De.Lantavo.Common.Localization.LantavoConversion.CurrentSystem.Length.FromStandardRounded(widthum/1000.0),
                 De.Lantavo.Common.Localization.LantavoConversion.CurrentSystem.Length.FromStandardRounded(lengthum / 1000.0));
        }
        public void Update(uint width, uint length)
        {
            widthum = width;
            lengthum = length;
            AdjustName();
        }
        /// <summary>
        /// Copies width and length from another size and rebuilds the name; a null source changes
        /// nothing.
        /// </summary>
        public void Update(drarezoPaperSize paperSize)
        {
            if (paperSize != null)
            {
                Update(paperSize.widthum, lengthum = paperSize.lengthum);
            }
        }

        public override string ToString()
        {
            return name;
        }

    }

    [Serializable]
    public class drarezoMediaType
    {
        public string name;
        public uint index;
        public Int64 Id;
        public uint Type;

        /// <summary>
        /// Marks the entry as unset: name null, index and Type uint.MaxValue, Id -1.
        /// </summary>
        public drarezoMediaType()
        {
            name = null;
            index = uint.MaxValue;
            Id = -1;
            Type = uint.MaxValue;
        }
        public drarezoMediaType(string n, uint i, Int64 id, uint type)
        {
            name = n;
            index = i;
            Id = id;
            Type = type;
        }

        public override string ToString()
        {
            return name;
        }

    }

    [Serializable]
    public class drarezoExitTrayLocation
    {
        public int value;
        public uint index;

        public drarezoExitTrayLocation()
        {
            index = 0;
            value = 0;
        }

        public drarezoExitTrayLocation(uint i, int v)
        {
            index = i;
            value = v;
        }

        /// <summary>
        /// Shows the numeric value, not the index.
        /// </summary>
        public override string ToString()
        {
            return value.ToString();
        }

    }

    /// <summary>
    /// Base for objects read by an SNMP walk: rootOid chooses the subtree, Read walks it and Fill
    /// copies the result in. Default supplies fallback content and Reset clears state; the base
    /// versions of Fill, Default and Reset do nothing.
    /// </summary>
    [Serializable]
    public class SnmpRead
    {
        public string rootOid;
        public string IpAddress;
        public int TickTimeout;

        public SnmpRead()
        {
            // The default TickTimeout; drarezoAccountingInfo and drarezoPdUiData raise it to
            // 600000000.
            TickTimeout = 100000000;
        }

        public virtual void Reset()
        {
        }

        public virtual void Fill( Dart.Snmp.VariableList x)
        {
        }
        /// <summary>
        /// Walks rootOid at the agent's address with SNMP version Two on UDP port 161, the standard
        /// SNMP agent port. An IPv6 address needs a socket bound to IPv6Any; otherwise the
        /// manager's default socket is used. IPAddress.Parse throws if IpAddress is not an address.
        /// The socket is disposed once the walk returns.
        /// </summary>
        public virtual Dart.Snmp.VariableList Read(De.Lantavo.BroadcastSearch.LantavoDorrelorAgent ka, Dart.Snmp.Manager km, string snmpCommunity = "public")
        {
            var r = System.Net.IPAddress.Parse(ka.IpAddress);
            Dart.Snmp.SnmpSocket ss;
            if (r.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                ss = new Dart.Snmp.SnmpSocket(km, new System.Net.IPEndPoint(System.Net.IPAddress.IPv6Any, 0));
            }
            else
            {
                ss = new Dart.Snmp.SnmpSocket(km);
            }
            Dart.Snmp.IPEndPoint ep = new Dart.Snmp.IPEndPoint(ka.IpAddress, r.AddressFamily, 161);
            using (ss)
            {
                return ss.Walk(rootOid, Dart.Snmp.SnmpVersion.Two, snmpCommunity, null, ep, 3, 100);
            }
        }
        public virtual void Default()
        {
        }
    }

    [Serializable]
    public class drarezoPdUiData : SnmpRead
    {
        public drarezoStatusInfo dorrelorStatus;
        public drarezoExitTrayLocation[] dorrelorExitTrayLocations;
        public gvdintPreset[] dorrelorPSPresets;
        public gvdintPreset[] dorrelorHPGLPresets;
        public gvdintPreset[] dorrelorQualityPresets;
        public drarezoConfiguration[] dorrelorConfigurations;
        public drarezoPaperSize[] dorrelorPaperSizes;
        public drarezoMediaType[] drarezoMediaTypes;
        public string[] dmOrientations;
        public gvdintPreset[] dorrelorStampPresets;
        public gvdintPreset[] dorrelorFolderPresets;
        public drarezoAccountingInfo dorrelorAccounting;
        public bool useMediaSource;
        /// <summary>
        /// Reset reaches only the status part.
        /// </summary>
        public override void Reset()
        {
            dorrelorStatus.Reset();
        }
        public override void Fill( Dart.Snmp.VariableList x )
        {
            DrarezoPrinterInfo.FillUiData(this, x);
        }

        public drarezoPdUiData()
        {
            dorrelorStatus = new drarezoStatusInfo();
            dorrelorAccounting = new drarezoAccountingInfo();
            rootOid = "1.3.6.1";
            TickTimeout = 600000000;
            useMediaSource = true;
        }

        /// <summary>
        /// Fills paper sizes, media types and orientations from built-in lists and sets the stamp
        /// and folder presets to null. The other preset, configuration and exit-tray arrays are
        /// left as they were.
        /// </summary>
        public override void Default()
        {
            // Sizes are in thousandths of a millimetre: 841000 by 1189000 is 841 by 1189 mm. Inch
            // sizes are converted at 25400 per inch, so 36 inches is 914400.
            dorrelorPaperSizes = new drarezoPaperSize[27];
            dorrelorPaperSizes[ 0] = new drarezoPaperSize("ISO A0 841x1189", 841000, 1189000, 257);
            dorrelorPaperSizes[ 1] = new drarezoPaperSize("ISO A1 594x841", 594000, 841000, 258);
            dorrelorPaperSizes[ 2] = new drarezoPaperSize("ISO A2 420x594", 420000, 594000, 259);
            dorrelorPaperSizes[ 3] = new drarezoPaperSize("ISO A3 297x420", 297000, 420000, 260);
            dorrelorPaperSizes[ 4] = new drarezoPaperSize("ISO A4 210x297", 210000, 297000, 261);
            dorrelorPaperSizes[ 5] = new drarezoPaperSize("ISO B1 707x1000", 707000, 1000000, 262);
            dorrelorPaperSizes[ 6] = new drarezoPaperSize("ISO B2 500x707", 500000, 707000, 262);
            dorrelorPaperSizes[ 7] = new drarezoPaperSize("Arch E 36x48", 914400, 1219200, 265);
            dorrelorPaperSizes[ 8] = new drarezoPaperSize("Arch E1 30x42", 762000, 1066800, 275);
            dorrelorPaperSizes[ 9] = new drarezoPaperSize("Arch D 24x36", 609600, 914400, 266);
            dorrelorPaperSizes[10] = new drarezoPaperSize("Arch C 18x24", 457200, 609600, 267);
            dorrelorPaperSizes[11] = new drarezoPaperSize("Arch B 12x18", 304800, 457200, 268);
            dorrelorPaperSizes[12] = new drarezoPaperSize("Arch A 9x12", 228600, 304800, 269);
            dorrelorPaperSizes[13] = new drarezoPaperSize("ANSI E 34x44", 863600, 1117600, 270);
            dorrelorPaperSizes[14] = new drarezoPaperSize("ANSI D 22x34", 558800, 863600, 271);
            dorrelorPaperSizes[15] = new drarezoPaperSize("ANSI C 17x22", 431800, 558800, 272);
            dorrelorPaperSizes[16] = new drarezoPaperSize("ANSI B 11x17", 279400, 431800, 273);
            dorrelorPaperSizes[17] = new drarezoPaperSize("ANSI A 8.5x11", 215900, 279400, 274);
            dorrelorPaperSizes[18] = new drarezoPaperSize("CHN A0 880x1230", 880000, 1230000, 264);
            dorrelorPaperSizes[19] =  new drarezoPaperSize("CHN A1 620x880", 620000, 880000, 264);
            dorrelorPaperSizes[20] = new drarezoPaperSize("CHN A2 440x620", 440000, 620000, 264);
            dorrelorPaperSizes[21] = new drarezoPaperSize("CHN A3 310x440", 310000, 440000, 264);
            dorrelorPaperSizes[22] = new drarezoPaperSize("CHN A4 210x310", 210000, 310000, 264);
            dorrelorPaperSizes[23] = new drarezoPaperSize("JIS B1 728x1030", 728000, 1030000, 263);
            dorrelorPaperSizes[24] = new drarezoPaperSize("JIS B2 515x728", 515000, 728000, 263);
            dorrelorPaperSizes[25] = new drarezoPaperSize("JIS B3 364x515", 364000, 515000, 263);
            dorrelorPaperSizes[26] = new drarezoPaperSize("JIS B4 257x364", 257000, 364000, 263);

            drarezoMediaTypes = new drarezoMediaType[3] { new drarezoMediaType("Bond", 1, 1, 1),
                                                  new drarezoMediaType("Film", 2, 2, 2),
                                                  new drarezoMediaType("Gloss", 3, 3, 3)  };

            dmOrientations = new string[4] { "Portrait", "Landscape", "Reverse Portrait", "Reverse Landscape" };
            dorrelorStampPresets = null;
            dorrelorFolderPresets = null;

            dorrelorStatus.Default();
            dorrelorAccounting.Default();
        }

        /// <summary>
        /// Resolves the agent, since CheckAvailable may replace ka with a found one. It then opens
        /// the reader handles for that agent, fills kpud from shared data, a printer read or
        /// defaults, and closes the handles.
        /// </summary>
        public static void GetUiData(De.Lantavo.BroadcastSearch.LantavoDorrelorAgent ka, ref drarezoPdUiData kpud)
        {
            CheckAvailable<drarezoPdUiData> chk = new CheckAvailable<drarezoPdUiData>(ref ka);
            GetAvailable<drarezoPdUiData> gkpud = new GetAvailable<drarezoPdUiData>(ka);
            gkpud.BringIn(ref kpud);
            gkpud.Dispose();
        }

    }

    /// <summary>
    /// Plain serializable record with no logic of its own.
    /// </summary>
    [Serializable]
    public class gvdprtInput
    {
        public int Index;
        public int Type;
        public int DimUnit;
        public int MediaDimFeedDirDeclared;
        public int MediaDimXFeedDirDeclared;
        public int MediaDimFeedDirChosen;
        public int MediaDimXFeedDirChosen;
        public int CapacityUnit;
        public int MaxCapacity;
        public int CurrentLevel;
        public int Status;

        public string MediaName;
        public string Name;
        public int MediaWeight;
 
        public string MediaType;
    }

    [Serializable]
    public class gvdprtMarker
    {
        public int Index;
        public int MarkTech;
        public int CounterUnit;
        public uint LifeCount;
        public uint PowerOnCount;
        public int ProcessColorants;
        public int SpotColorants;
        public int AddressabilityUnit;
        public int AddressabilityFeedDir;
        public int AddressabilityXFeedDir;
        public int NorthMargin;
        public int SouthMargin;
        public int WestMargin;
        public int EastMargin;
        public int Status;

    }

    [Serializable]
    public class gvdprtMarkerSupplies
    {
        public int Index;
        public int MarkerIndex;
        public int ColorantIndex;
        public int Class;
        public int Type;
        public string Description;
        public int SupplyUnit;
        public int MaxCapacity;
        public int Level;
    }

    [Serializable]
    public class gvdprtMarkerColorant
    {
        public int Index;
        public int Role;
        public string Value;
    }

    [Serializable]
    public class gvdkipCounter
    {
        public int Index;
        public string DisplayName;
        public string Total;
        public string Unit;

    }

    [Serializable]
    public class gvdkipInformation
    {
        public int Index;
        public string DisplayName;
        public string Version;

    }

    [Serializable]
    public class gvdkipPendingJob
    {
        public int Index;
        public string dorrelorQueuePendingTitle;
        public string dorrelorQueuePendingUserName;
        public string dorrelorQueuePendingMediaName;
        public string dorrelorQueuePendingLastSubmitted;
        public string dorrelorQueuePendingStatus;
        public string dorrelorQueuePendingState;
    }

    [Serializable]
    public class drarezoCurrentJob
    {
        public string dorrelorQueueCurrentJobTitle;
        public string dorrelorQueueCurrentJobStatus;
        public string dorrelorQueueCurrentJobState;
    }

    /// <summary>
    /// Unlike SnmpRead and the other data types here, it is not marked [Serializable], so
    /// BinaryFormatter rejects it. It is filled only by Fill from a walk of its rootOid.
    /// </summary>
    public class drarezoPendingJobInfo : SnmpRead
    {
        public gvdkipPendingJob[] PendingJobInfos;

        public drarezoPendingJobInfo()
        {
            rootOid = "1.3.6.1.4.1.21687.1.1.1.20.3.1";
            TickTimeout = 100000000;
        }

        public override void Fill( Dart.Snmp.VariableList x )
        {
            DrarezoPrinterInfo.FillPendingJobs(this, x);
        }
    }

    /// <summary>
    /// Like drarezoPendingJobInfo, it lacks [Serializable] and is filled from a walk of its own
    /// rootOid subtree.
    /// </summary>
    public class drarezoVersionInfo : SnmpRead
    {
        public gvdkipInformation[] VersionInfos;

        public drarezoVersionInfo()
        {
            rootOid = "1.3.6.1.4.1.21687.1.1.1.13.1.1";
            TickTimeout = 100000000;
        }

        public override void Fill(Dart.Snmp.VariableList x)
        {
            DrarezoPrinterInfo.FillVersions(this, x);
        }
    }
}
