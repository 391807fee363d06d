namespace SOLNOTEC.Support
{
    /// <summary>
    /// Well-known addresses
    /// </summary>
    public static class CPLLCIPAddress
    {
        /// <summary>
        /// mDNS group: the query destination and the group the listener joins
        /// </summary>
        public const string cIPAddressMDNS = "224.0.0.251";
    }
}
