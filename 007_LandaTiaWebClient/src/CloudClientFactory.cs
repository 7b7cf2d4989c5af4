/*
 * Creates CloudServiceClient instances that share one base URL and one SessionHeaders object, so a
 * session ID picked up from any client's response is sent on later requests from all of them.
 */
using System;
using LandaTia.Core.Network;

namespace LandaTia.WebClient
{
  public class CloudClientFactory : ICloudClientFactory
  {
    private readonly Uri baseUrl;
    private readonly SessionHeaders sessionHeaders;

    public CloudClientFactory(Uri baseUrl, SessionHeaders sessionHeaders)
    {
      this.baseUrl = baseUrl;
      this.sessionHeaders = sessionHeaders;
    }

    public IWebServiceClient CreateClient(IAuthSession authSession)
    {
      return new CloudServiceClient(baseUrl, authSession, sessionHeaders);
    }

    public IWebServiceClient CreateClient(IAuthSession authSession, string companyId)
    {
      // The company ID is fixed for this client and is passed to the auth session for each request
      // it creates.
      return new CloudServiceClient(baseUrl, authSession, sessionHeaders, companyId);
    }
  }
}
