using System;
using System.Runtime.InteropServices;

namespace TravellingBlogger.API
{
    /// <summary>
    /// This class wraps the native ConnectionManager provided by Windows Mobile.
    /// It is designed to manage shared connection usage by
    /// multiple threads, and is single instance.
    /// </summary>
    public sealed class ConnectionManager
    {
        #region Flags and Attribute Definitions

        const int CONNMGR_PARAM_GUIDDESTNET = 0x00000001;
        const int CONNMGR_FLAG_PROXY_HTTP = 0x00000001;
        const int WM_APP_CONNMGR = 0x00000400; // = WM_APP
        
        #endregion

        #region Structure Definitions

        /// <summary>
        /// The ConnectionInfo struct contains the configuration information
        /// required to establish the network connection.
        /// </summary>
        internal struct ConnectionInfo
        {
            public uint cbSize;
            public uint dwParams;
            public uint dwFlags;
            public uint dwPriority;
            public int bExclusive;
            public int bDisabled;
            public System.Guid guidDestNet;
            public IntPtr hWnd;
            public uint uMsg;
            public uint lParam;
            public uint ulMaxCost;
            public uint ulMinRcvBw;
            public uint ulMaxConnLatency;
        } // ConnectionInfo

        #endregion

        #region External Methods

        /// <summary>
        /// Releases the specified connection.
        /// </summary>
        [DllImport("cellcore.dll", SetLastError = true)]
        extern internal static int ConnMgrReleaseConnection(IntPtr hConnection, int bCache );

        /// <summary>
        /// Establishes the specified network connection.
        /// </summary>
        [DllImport("cellcore.dll", SetLastError = true)]
        extern internal static int ConnMgrEstablishConnection(
            ref ConnectionInfo ConnInfo,
            out IntPtr phConnection);

        /// <summary>
        /// Establishes the specified network connection.
        /// This method is synchronous.
        /// </summary>
        [DllImport("cellcore.dll", SetLastError=true)]
        extern internal static int ConnMgrEstablishConnectionSync(
            ref ConnectionInfo ConnInfo,
            out IntPtr phConnection,
            uint dwTimeout,
            out uint pdwStatus);

        /// <summary>
        /// Enumerates existing network destinations.
        /// </summary>
        [DllImport("cellcore.dll", SetLastError=true)]
        extern internal static int ConnMgrEnumDestinations(
            int nIndex,
            IntPtr pDestinationInfo);

        /// <summary>
        /// Returns the GUID of the network connections that may connect to the
        /// specified URL.
        /// </summary>
        [DllImport("cellcore.dll", SetLastError=true)]
        extern internal static int ConnMgrMapURL(
            string pwszUrl,
            ref System.Guid pguid,
            IntPtr pdwIndex);

        /// <summary>
        /// Returns the status of the specified connection.
        /// </summary>
        [DllImport("cellcore.dll", SetLastError=true)]
        extern internal static int ConnMgrConnectionStatus(
            IntPtr hConnection,
            out uint pdwStatus);
    
        /// <summary>
        /// Used to determine if the ConnectionManager has been started.
        /// Registered under Services/ConnMgr.
        /// </summary>
        [DllImport("cellcore.dll")]
        extern internal static IntPtr ConnMgrApiReadyEvent();

        /// <summary>
        /// Closes a handle to an object.
        /// </summary>
        [DllImport( "coredll.dll")]
        extern internal static int CloseHandle( IntPtr hObject );

        #endregion

        #region Private Fields

        // We want to connect to 
        // Support both pocket and internet
        private readonly Guid IID_DestNetInternet = new Guid("{436ef144-b4fb-4863-a041-8f905a62c572}");

        IntPtr _hConnection;
        // Set when creating a connection,
        // used to identify messages sent to 
        // our window during connection
        // negotation.
        internal IntPtr _hWnd = IntPtr.Zero;
        private ConnectionInfo _ci;

        /// <summary>
        /// 0xffffffff is the largest uint, so the synchronous connect below gets the biggest
        /// timeout it can be given.
        /// </summary>
        uint _dwTimeout = 0xffffffff;

        /// <summary>
        /// Counts Connect calls not yet matched by RequestDisconnect. The handle is released only
        /// when the count drops to zero or below.
        /// </summary>
        int _lockCount = 0;

        #endregion

        #region Singleton Pattern Object

        // Object for doing our double-checking
        static readonly object _padlock = new object();
        // Our singleton
        static ConnectionManager _instance = null;
        // Used for synchronization of the connection.
        static readonly object _syncRoot = new object();

        /// <summary>
        /// Return an instance of our ConnectionManager.
        /// For now, this implementation does not allow
        /// managing of multiple connections.
        /// </summary>
        public static ConnectionManager Instance
        {
            get
            {
                // The lock makes concurrent first calls build exactly one instance.
                lock (_padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new ConnectionManager();
                    }
                    return _instance;
                }
            }
        }
        #endregion

        #region ctor
        /// <summary>
        /// Private constructor as we are a singleton usage.
        /// </summary>
        private ConnectionManager()
        {
        }
        #endregion

        /// <summary>
        /// Return the current status of the connection.
        /// </summary>
        public ConnectionStatus Status
        {
            get
            {
                // This just needs to be "Unknown"
                ConnectionStatus status = ConnectionStatus.Unknown;
                uint pdwStatus;

                // The monitor is reentrant, so Connect can read Status while it already holds
                // _syncRoot.
                lock(_syncRoot)
                {
                    if (_hConnection == IntPtr.Zero)
                    {
                        return ConnectionStatus.Disconnected;
                    }

                    // Get the current state.
                    long err = ConnMgrConnectionStatus(_hConnection, out pdwStatus);

                    if (err == (long)Errors.ERROR_INVALID_HANDLE)
                    {
                        throw new InvalidOperationException("Invalid handle");
                    }
                    else if (err == 0L)
                    {
                        // The native status value is cast directly, so ConnectionStatus must use
                        // the same numbers as the native status codes.
                        status = (ConnectionStatus)pdwStatus;
                    }
                }
                return status;
            }
        }

        /// <summary>
        /// Default connection method; used when nothing is specified.
        /// </summary>
        public void Connect()
        {
            Connect("http://blog-host.example");
        }

        /// <summary>
        /// Establish a connection to the specified URL. The URL is not required 
        /// to get a connection; although if the phone requires a specific 
        /// network connection to access the URL, it is suggested you specify 
        /// the URL.
        /// </summary>
        public void Connect(String url)
        {
            Guid guidDestNet;
            uint dwStatus;
            int ret;

            // Use a sync lock for the connection.
            lock (_syncRoot)
            {
                // The count rises even when the connection already exists and the method returns
                // early, so every Connect call needs its own RequestDisconnect.
                _lockCount++;

                if (Status == ConnectionStatus.Connected)
                {
                    return;
                }

                // Get the network we need to connect.
                guidDestNet = MapUrl(url);

                // Initialize the ConnectionInfo structure.
                _ci.guidDestNet = IID_DestNetInternet; 
                // cbSize must be set after the struct's layout is final; the native call uses it
                // to check the struct version.
                _ci.cbSize = (uint)Marshal.SizeOf(_ci);
                _ci.dwParams = CONNMGR_PARAM_GUIDDESTNET;
                _ci.dwFlags = 0;
                _ci.dwPriority = (uint)Priority.Normal;
                _ci.bExclusive = Convert.ToInt32(false);
                _ci.bDisabled = Convert.ToInt32(false);
                _ci.hWnd = _hWnd;
                _ci.uMsg = WM_APP_CONNMGR;
                _ci.lParam = 0;


                // Make the connection and specify the
                // ConnectionInfo structure.
                ret = ConnMgrEstablishConnectionSync(ref _ci, out _hConnection, _dwTimeout, out dwStatus);
                // On failure the lock count already went up, so the caller still has to balance it
                // with RequestDisconnect.
                if(ret != 0)
                {
                    throw new InvalidOperationException("Failed to make a connection.");
                }
            }
        }

        /// <summary>
        /// Releases the managed connection; used when the last connection releases.
        /// Internally will only continually track the connections until the last
        /// has been released. If a Connect() operation is called while a Disconnect()
        /// is pending, the disconnect will regain a lock count.
        /// 
        /// While complex, this was designed specifically for asynchronous
        /// web service use and handles multiple simultaneous "Connect"
        /// operations.
        /// </summary>
        public void RequestDisconnect()
        {
            lock (_syncRoot)
            {
                _lockCount--;
                // While other callers still hold the connection, only the count drops.
                if (_lockCount > 0)
                {
                    return;
                }
                if (_hConnection == IntPtr.Zero)
                {
                    return;
                }

                int ret = ConnMgrReleaseConnection(_hConnection, Convert.ToInt32(false));

                // The handle is closed and cleared only when the release succeeds; on failure it
                // stays set and a later Status read still reports against it.
                if (ret == 0)
                {
                    CloseHandle(_hConnection);
                    _hConnection = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Return a "network" that we can use to communicate with the
        /// target address.
        /// </summary>
        public Guid MapUrl(string Url)
         {
            Guid guidEntity = System.Guid.Empty;

            // Start a synchronous lock on the connection.
            lock (_syncRoot)
            {
                IntPtr pdwIndex = IntPtr.Zero;
                // The return code is not checked; if mapping fails, Guid.Empty is returned.
                ConnMgrMapURL(Url, ref guidEntity, pdwIndex);
            }
            return guidEntity;
        }
    }
}
