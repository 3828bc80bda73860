namespace TravellingBlogger.API
{
    /// <summary>
    /// Connection priority passed to the connection manager; Normal is the user-interactive one.
    /// </summary>
    public enum Priority
    {
        Normal = 0x08000
    };
}
