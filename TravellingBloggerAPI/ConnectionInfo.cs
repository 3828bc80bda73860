using System;
using System.Runtime.InteropServices;

namespace TravellingBlogger.API
{
    #region structs
    /// <summary>
    /// Sequential layout keeps fields in declared order when marshalled, so do not reorder, add or
    /// retype them. bExclusive and bDisabled are Int32 rather than bool to keep them four bytes
    /// wide.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct ConnectionInfo
    {
        /// <summary>
        /// Indicates the size of the structure.
        /// </summary>
        public UInt32 cbSize;
        /// <summary>
        /// Specifies the aspects of the connection for which the caller is requesting status
        /// </summary>
        public UInt32 dwParams;
        public UInt32 dwFlags;
        public UInt32 dwPriority;
        /// <summary>
        /// Boolean
        /// </summary>
        public Int32 bExclusive;
        /// <summary>
        /// Boolean
        /// </summary>
        public Int32 bDisabled;
        public Guid guidDestNet;
        public IntPtr hWnd;
        public UInt32 uMsg;
        public UInt32 lParam;
        public UInt32 ulMaxCost;
        public UInt32 ulMinRcvBw;
        public UInt32 ulMaxConnLatency;
    }
    #endregion structs
}
