/*
 * Builds requests against one cloud base URL, applies the auth session and shared session headers
 * to each, and updates the session ID from each final response. API calls are placed under /api
 * below the base path. The client always reports a direct connection, exposes no cookies and has
 * nothing to reset.
 */
using System;
using LandaTia.Core;
using LandaTia.Core.Network;

namespace LandaTia.WebClient
{
  public class CloudServiceClient : IWebServiceClient
  {
    private readonly Uri baseUrl;
    private readonly string basePath;
    private readonly string companyId;
    private readonly IAuthSession authSession;
    private readonly SessionHeaders sessionHeaders;

    public CloudServiceClient(Uri baseUrl, IAuthSession authSession, SessionHeaders sessionHeaders, string companyId=null)
    {
      UriBuilder rootUrl = new UriBuilder(baseUrl);
      rootUrl.Path = "/";
      this.baseUrl = rootUrl.Uri;
      this.basePath = baseUrl.AbsolutePath;
      this.authSession = authSession;
      this.sessionHeaders = sessionHeaders;
      this.companyId = companyId;
    }

    public ConnectionType ConnectionType
    {
      get { return ConnectionType.Direct; }
    }

    public string HostName
    {
      get { return baseUrl.Host; }
    }

    public Uri BaseUrl
    {
      get { return baseUrl; }
    }

    public System.Net.CookieCollection Cookies
    {
      get { return null; }
    }
    public IWebServiceRequest CreateRequest(string method, RequestType type, string relativeUrl)
    {
      const string apiRoot = "/api";
      string url;
      if (type == RequestType.ApiCall)
        url = UriUtils.JoinUri(basePath, apiRoot, relativeUrl);
      else
        url = UriUtils.JoinUri(basePath, relativeUrl);
      // Auth is applied before the session headers, and both go through AddHeader, so they are
      // kept for redirected hops.
      BasicClientRequest request = new BasicClientRequest(method, baseUrl, url);
      authSession?.Apply(request, companyId);
      sessionHeaders?.PrepareRequest(request);
      request.ResponseReceived += OnResponseReceived;
      return request;
    }
    /// <summary>
    /// Same as the other overload, except that the given tenant, not the constructor's companyId,
    /// is passed to authSession.Apply.
    /// </summary>
    public IWebServiceRequest CreateRequest(string method, RequestType type, string relativeUrl, string tenant)
    {
      const string apiRoot = "/api";
      string url;
      if (type == RequestType.ApiCall)
        url = UriUtils.JoinUri(basePath, apiRoot, relativeUrl);
      else
        url = UriUtils.JoinUri(basePath, relativeUrl);
      BasicClientRequest request = new BasicClientRequest(method, baseUrl, url);
      authSession?.Apply(request, tenant);
      sessionHeaders?.PrepareRequest(request);
      request.ResponseReceived += OnResponseReceived;
      return request;
    }
    private void OnResponseReceived(IWebServiceRequest request, IWebServiceResponse response)
    {
      // The handler detaches itself, so each request updates the session ID once; a client
      // without session headers has none to update.
      sessionHeaders?.UpdateSessionIdFromResponse(response);
      ((BasicClientRequest)request).ResponseReceived -= OnResponseReceived;
    }

    public void ResetLoginSession()
    { }
  }
}
