/*
 * Creates clients that reach a device directly by host and port, or through the cloud by device
 * and company id.
 */
using System;
using System.Net;

namespace LandaTia.WebClient
{
    public interface IDeviceClientFactory
    {
        IWebServiceClient CreateDirectClient(string hostName, int port, bool secure, ICredentials credentials);
        IWebServiceClient CreateCloudClient(Uri baseUrl, string deviceId, string companyId);
    }
}
