namespace nsoftware.core
{
    using core.j2cs;
    
    /// <summary>Specifies the cipher mode used for the encryption. </summary>
    public enum CipherMode
    {
        /// <summary>Cipher Block Chaining</summary>
        CBC = 1,
        /// <summary>Electronic Codebook</summary>
        ECB = 2,
        /// <summary>Output Feedback</summary>
        OFB = 3,
        /// <summary>Cipher Feedback</summary>
        CFB = 4,
        /// <summary>Ciphertext Stealing</summary>
        CTS = 5,
    }
}
