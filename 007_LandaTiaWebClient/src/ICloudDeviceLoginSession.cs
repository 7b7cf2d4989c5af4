/*
 * Login state for one device as CloudDeviceClient uses it: cached login info, a logging-in flag
 * that allows quick 401 retries, a sign-on flag that stops SSO token URLs, and a shared cookie
 * container.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace LandaTia.WebClient
{
    public interface ICloudDeviceLoginSession
    {
        DeviceLoginInfo LoginInfo { get; }
        ConnectionType ConnectionType { get; }
        string HostName { get; }

        bool SignOnComplete { get; set; }
        bool IsLoggingIn { get; }
        CookieContainer CookieContainer { get; }

        Task<DeviceLoginInfo> Login(CancellationToken cancelToken);
        void Reset();
    }
}
