namespace WinSpotMonitor.ViewModels.Interfaces
{
    /// <summary>
    /// Result of an authentication attempt. The Mfa values and InvalidCode are the cloud MFA cases,
    /// which the caller handles separately from Failed.
    /// </summary>
    public enum LoginResult
    {
        /// <summary>
        /// Login succeeded.
        /// </summary>
        Success,

        /// <summary>
        /// Login failed for any reason.
        /// </summary>
        Failed,

        /// <summary>
        /// Login worked, but the user has never logged in, so the cloud user id couldn't be retrieved.
        /// </summary>
        FirstCloudLoginFailed,

        /// <summary>
        /// Password or login name incorrect
        /// </summary>
        ProtocolError,

        /// <summary>
        /// Cloud MFA is configured but the code was not passed back.
        /// </summary>
        MfaCodeRequired,

        /// <summary>
        /// MFA is not configured and needs to be for the customer.
        /// </summary>
        MfaConfigRequired,

        /// <summary>
        /// Invalid code
        /// </summary>
        InvalidCode
    }
}
