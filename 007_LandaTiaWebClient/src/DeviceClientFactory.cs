/*
 * Builds device clients: direct ones reach a host with credentials, while cloud ones chain a
 * CloudServiceClient into a CloudDeviceLoginSession into a CloudDeviceClient, all sharing this
 * factory's scheduler, time provider, auth session and session headers.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using LandaTia.Core;
using LandaTia.Core.Network;

namespace LandaTia.WebClient
{
    public class DeviceClientFactory : IDeviceClientFactory
    {
        private readonly TaskScheduler taskScheduler;
        private readonly ITimeProvider timeProvider;
        private readonly IAuthSession authSession;
        private readonly SessionHeaders sessionHeaders;
        private readonly IWebServiceRequestFactory requestFactory;

        public DeviceClientFactory(TaskScheduler taskScheduler, ITimeProvider timeProvider, IAuthSession authSession, SessionHeaders sessionHeaders)
        {
            this.taskScheduler = taskScheduler;
            this.timeProvider = timeProvider;
            this.authSession = authSession;
            this.sessionHeaders = sessionHeaders;

            // One request factory per instance, shared by every cloud client it creates.
            requestFactory = new BasicClientRequestFactory();
        }

        public IWebServiceClient CreateDirectClient(string hostName, int port, bool secure, ICredentials credentials)
        {
            // A port of 0 leaves the scheme's default port in DirectDeviceClient.
            return new DirectDeviceClient(hostName, secure, sessionHeaders, port) { Credentials = credentials  };
        }

        public IWebServiceClient CreateCloudClient(Uri baseUrl, string deviceId, string companyId)
        {
            // Each call creates a new login session, so cloud clients from this factory do not
            // share login state.
            return new CloudDeviceClient(
                new CloudDeviceLoginSession(new CloudServiceClient(baseUrl, authSession, sessionHeaders, companyId), deviceId, taskScheduler, timeProvider),
                requestFactory,
                timeProvider,
                sessionHeaders);
        }
    }
}
