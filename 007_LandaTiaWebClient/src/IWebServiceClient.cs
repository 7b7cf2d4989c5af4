/*
 * Common face of direct and cloud device clients: connection details, cookies, and request
 * creation whose URL depends on RequestType.
 */
using System;
using System.Net;

namespace LandaTia.WebClient
{
    public interface IWebServiceClient
    {
        ConnectionType ConnectionType { get; }
        string HostName { get; }
        Uri BaseUrl { get; }

        CookieCollection Cookies { get; }

        IWebServiceRequest CreateRequest(string method, RequestType type, string relativeUrl);
        IWebServiceRequest CreateRequest(string method, RequestType type, string relativeUrl, string tenant);

        void ResetLoginSession();
    }
}
