namespace WinSpotMonitor.Retrievers
{
    /// <summary>
    /// Sorts retrieval failures so the app can react to each kind, for example by asking for the
    /// password again on Authentication.
    /// </summary>
    public enum RetrieverExceptionType
    {
        /// <summary>
        /// Access is denied. User name or password are incorrect.
        /// It's possible the password requires updating, but not guaranteed.
        /// </summary>
        Authentication,

        /// <summary>
        /// Other. Something weird happened. User isn't sure.
        /// </summary>
        Other,

        /// <summary>
        /// Time skew, DNS, clock issue.
        /// </summary>
        Communication
    }
}
