namespace nsoftware.IPWorks
{
    using core.j2cs;
    
    /// <summary>Specifies the desired authorization scheme.</summary>
    public enum HttpAuthSchemes
    {
        /// <summary>Basic Authentication. This scheme is the default one.</summary>
        authBasic = 0,
        /// <summary>Digest Authentication.</summary>
        authDigest = 1,
    }
}
