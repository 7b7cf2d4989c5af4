namespace WinSpotMonitor.Network
{
    /// <summary>
    /// Current status of the connections to the DVR.
    /// <see cref="ConnectionStatusState"/> is bound to this enum in XAML, so this enum can't be replaced without updating the converter.
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// Declared first, so it is the default value of a field of this type before any status has
        /// been set.
        /// </summary>
        Unknown, // There hasn't been a status determination yet
        Valid,    // There has been a status determination and it was good
        Error   // There has been a status determination and it was bad
    }
}
