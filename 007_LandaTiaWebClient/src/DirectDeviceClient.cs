/*
 * Reaches a device host directly with no login step: every request is a BasicClientRequest against
 * a base URL built from scheme, host and port, carrying the client's credentials and session
 * headers, with /api prefixed for API calls.
 */
using System;
using System.Net;
using LandaTia.Core;

namespace LandaTia.WebClient
{
    public class DirectDeviceClient : IWebServiceClient
    {
        private readonly string hostName;
        private readonly SessionHeaders sessionHeaders;
        private const string ApiRoot = "/api";
        private readonly string scheme;
        private readonly int port;

        public DirectDeviceClient(string hostName, bool secure, SessionHeaders sessionHeaders, int port = 0)
        {
            this.hostName = hostName;
            this.sessionHeaders = sessionHeaders;
            this.port = port;
            scheme = secure ? "https" : "http";
        }

        public ICredentials Credentials { get; set; }

        public ConnectionType ConnectionType { get { return ConnectionType.Direct; } }
        public string HostName { get { return hostName; } }

        /// <summary>
        /// Rebuilt on every read from the scheme, host and port fixed in the constructor.
        /// </summary>
        public Uri BaseUrl
        {
            get
            {
                var uri = new UriBuilder { Scheme = scheme, Host = hostName };
                if (port != 0)
                    uri.Port = port;
                return uri.Uri;
            }
        }

        /// <summary>
        /// No cookies are kept for direct connections.
        /// </summary>
        public CookieCollection Cookies { get { return null; } }

        public IWebServiceRequest CreateRequest(string method, RequestType type, string relativeUrl)
        {
            // An ApiCall has its relative URL joined under /api; a Generic request uses it
            // unchanged.
            relativeUrl = type == RequestType.ApiCall ? UriUtils.JoinUri(ApiRoot, relativeUrl) : relativeUrl;
            var request = new BasicClientRequest(method, BaseUrl, relativeUrl) { Credentials = Credentials };

            if (sessionHeaders != null)
                sessionHeaders.PrepareRequest(request);

            return request;
        }

        /// <summary>
        /// The tenant is ignored.
        /// </summary>
        public IWebServiceRequest CreateRequest(string method, RequestType type, string relativeUrl, string tenant)
        {
            return CreateRequest(method, type, relativeUrl);
        }

        /// <summary>
        /// There is no login state to clear.
        /// </summary>
        public void ResetLoginSession()
        {
            /* do nothing */
        }
    }
}
