using LandaTia.Core.Network;
using LandaTia.WebClient;

namespace WinSpotMonitor.Network
{
    /// <summary>
    /// Provides web clients for cloud access. The root client is the entry point, and per-company
    /// clients are obtained through it.
    /// </summary>
    public interface ICloudClientManager
    {
        /// <summary>
        /// The authentication session.
        /// </summary>
        IAuthSession AuthSession { get; set; }

        /// <summary>
        /// Returns the root CloudWebClient. Note: This can only be used for cloud operations and shouldn't need to be used directly, instead GetCloudClient(string id) should be used instead.
        /// </summary>
        /// <returns></returns>
        IWebServiceClient GetRootCloudClient();

        /// <summary>
        /// Returns the CloudWebClient we can access through the root CloudWebClient.
        /// </summary>
        /// <returns></returns>
        IWebServiceClient GetCloudClient(string companyId);
    }
}
