namespace nsoftware.IPWorks
{
    using core.j2cs;
    
    /// <summary>Specifies the firewall type being used.</summary>
    public enum HttpFirewallTypes
    {
        /// <summary>No firewall protection is provided.</summary>
        fwNone = 0,
        /// <summary>Data is tunneled through a firewall via the HTTP protocol.</summary>
        fwTunnel = 1,
        /// <summary>Data is procedured through a firewall via the SOCKS version 4 protocol.</summary>
        fwSOCKS4 = 2,
        /// <summary>Data is procedured through a firewall via the SOCKS version 5 protocol.</summary>
        fwSOCKS5 = 3,
    }
}
