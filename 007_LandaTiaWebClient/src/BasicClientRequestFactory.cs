/*
 * Creates BasicClientRequest instances for a method and URI, setting either a cookie container or
 * credentials on each one.
 */
using System;
using System.Net;

namespace LandaTia.WebClient
{
  public class BasicClientRequestFactory : IWebServiceRequestFactory
  {
    public IWebServiceRequest CreateRequest(string method, Uri uri,
      CookieContainer cookieContainer=null)
    {
      var request = new BasicClientRequest(method, uri);
      // When the default null is passed, the container that CreateHttpRequest made is replaced
      // with null.
      request.CookieContainer = cookieContainer;
      return request;
    }

    public IWebServiceRequest CreateRequest(string method, Uri uri,
      ICredentials credentials)
    {
      BasicClientRequest request = new BasicClientRequest(method, uri);
      request.Credentials = credentials;
      return request;
    }
  }
}
