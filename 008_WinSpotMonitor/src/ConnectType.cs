namespace WinSpotMonitor
{
    /// <summary>
    /// A step in the login process to be started.
    /// </summary>
    /// <remarks>
    /// Note that that localhost indicates a potential local network connection;
    /// it doesn't specify that the connection to spotmonitor itself is through localhost (127.0.0.1).
    /// </remarks>
    public enum ConnectType
    {
        /// <summary>
        /// Direct to DVR over localhost
        /// </summary>
        Localhost,

        /// <summary>
        /// Direct to DVR over a network
        /// </summary>
        LocalNetwork,

        /// <summary>
        /// VPN to DVR
        /// </summary>
        Cloud
    }
}
