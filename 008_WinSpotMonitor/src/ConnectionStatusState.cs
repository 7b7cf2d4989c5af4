namespace WinSpotMonitor
{
    /// <summary>
    /// The visible state of the connection status SwsmContent.  Bound in XAML.
    /// </summary>
    public enum ConnectionStatusState
    {
        /// <summary>
        /// Bound in XAML by name, so renaming or removing a member breaks the bindings that use it.
        /// </summary>
        Success, // A success state
        Error,   // An error state
        LabelHidden, // The SwsmContent should be hidden
    }
}
