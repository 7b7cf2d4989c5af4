/*
 * Creates cloud web service clients on demand from a factory, each signed in with whatever
 * AuthSession holds at the moment of the call.
 */
using LandaTia.Core.Network;
using LandaTia.WebClient;

namespace WinSpotMonitor.Network
{
    /// <summary>
    /// Hands out cloud service clients signed in with the current AuthSession.
    /// </summary>
    public class CloudClientManager : ICloudClientManager
    {
        private readonly ICloudClientFactory clientFactory;

        public CloudClientManager(ICloudClientFactory clientFactory)
        {
            this.clientFactory = clientFactory;
        }

        /// <summary>
        /// Read on every call, so a changed session applies to clients created afterwards, not to
        /// ones already handed out.
        /// </summary>
        public IAuthSession AuthSession { get; set; }

        public IWebServiceClient GetRootCloudClient()
        {
            // Each call makes a new client; nothing is cached.
            return clientFactory.CreateClient(AuthSession);
        }

        public IWebServiceClient GetCloudClient(string companyId)
        {
            return clientFactory.CreateClient(AuthSession, companyId);
        }
    }
}
