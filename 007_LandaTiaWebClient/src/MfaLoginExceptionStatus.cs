/*
 * Reasons an MFA login can stop: setup needed, or a code needed.
 */
namespace LandaTia.WebClient
{
    public enum MfaLoginExceptionStatus
    {
        MfaConfigRequired,
        MfaCodeRequired
    }
}
