/*
 * Creates cloud service clients for an auth session, optionally tied to a company id.
 */
using LandaTia.Core.Network;

namespace LandaTia.WebClient
{
    public interface ICloudClientFactory
    {
        IWebServiceClient CreateClient(IAuthSession credentials);
        IWebServiceClient CreateClient(IAuthSession credentials, string companyId);
    }
}
