namespace TravellingBlogger.API
{
    /// <summary>
    /// Native error codes returned by the connection manager calls.
    /// </summary>
    public enum Errors
    {
        ERROR_INVALID_HANDLE = 6
    };
}
