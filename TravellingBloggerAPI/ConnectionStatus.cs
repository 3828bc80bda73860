namespace TravellingBlogger.API
{
    /// <summary>
    /// The connection manager's CONNMGR_STATUS_* numbers, since Status casts the native value.
    /// </summary>
    public enum ConnectionStatus
    {
        Unknown = 0x00, Connected = 0x10, Disconnected = 0x20
    };
}
