/*
 * Creates real requests for an absolute URI, either sharing a cookie container or using
 * credentials.
 */
using System;
using System.Net;

namespace LandaTia.WebClient
{
    public interface IWebServiceRequestFactory
    {
        IWebServiceRequest CreateRequest(string method, Uri uri, CookieContainer cookieContainer = null);
        IWebServiceRequest CreateRequest(string method, Uri uri, ICredentials credentials);
    }
}
