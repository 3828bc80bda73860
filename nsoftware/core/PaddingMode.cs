namespace nsoftware.core
{
    using core.j2cs;
    
    /// <summary>Specifies the padding mode for the cipher. </summary>
    public enum PaddingMode
    {
        /// <summary>No padding.</summary>
        None = 1,
        /// <summary>The value of each added byte is the number of bytes that are added.</summary>
        PKCS7 = 2,
        /// <summary>The added bytes are zeros.</summary>
        Zeros = 3,
    }
}
