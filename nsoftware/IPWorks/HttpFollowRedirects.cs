namespace nsoftware.IPWorks
{
    using core.j2cs;
    
    /// <summary>Specifies how redirection requests should be handled.</summary>
    public enum HttpFollowRedirects
    {
        /// <summary>Do not follow redirects.</summary>
        frNever = 0,
        /// <summary>Follow all valid redirects.</summary>
        frAlways = 1,
        /// <summary>Follow original scheme redirects only.</summary>
        frSameScheme = 2,
    }
}
