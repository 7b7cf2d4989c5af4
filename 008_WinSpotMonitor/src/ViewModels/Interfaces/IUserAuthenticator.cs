using System.Threading;
using System.Threading.Tasks;
using LandaTia.Core.Network;

namespace WinSpotMonitor.ViewModels.Interfaces
{
    /// <summary>
    /// Authenticates a user against an unknown mystery meat. Could be spotmonitor, could be (associated) DVR or something yet unknown.
    /// </summary>
    public interface IUserAuthenticator
    {
        /// <summary>
        /// The current authentication session.
        /// </summary>
        IAuthSession AuthSession { get; }

        /// <summary>
        /// Authenticates a user asynchronously.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="cancelToken"></param>
        /// <returns>Success if authentication succeeded.</returns>
        Task<LoginResult> Authenticate(string userName, string password, CancellationToken cancelToken, bool isCloud);
    }
}
