/*
 * Sends requests to a device through a cloud login session. CreateRequest returns a
 * CloudDeviceRequest that keeps method, URL, content type, headers and a buffered body. It builds
 * the real request only when a body stream or response is first asked for, logging in through
 * GetLoginInfo if no login info is cached. Until a response succeeds and sets the session's
 * SignOnComplete flag, each built URL carries the SSO token as ssotkp. A 401 leads to one reset
 * and retry, skipped when the last login began under a minute earlier and no login is running;
 * lastAuthTime carries that start time from the client to its requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using LandaTia.Core;

namespace LandaTia.WebClient
{
    public class CloudDeviceClient : IWebServiceClient
    {
        /// <summary>
        /// A 401 that arrives sooner than this after a login began is rethrown instead of retried,
        /// unless the session is logging in at that moment.
        /// </summary>
        private static readonly TimeSpan MinReauthInterval = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Path segment placed between the login base URL and the relative URL for
        /// RequestType.ApiCall requests.
        /// </summary>
        private const string ApiRoot = "/apix";

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof (CloudDeviceClient));
        private readonly ICloudDeviceLoginSession loginSession;
        private readonly IWebServiceRequestFactory requestFactory;
        private readonly ITimeProvider timeProvider;
        private readonly SessionHeaders sessionHeaders;

        public CloudDeviceClient(
            ICloudDeviceLoginSession loginSession,
            IWebServiceRequestFactory requestFactory,
            ITimeProvider timeProvider,
            SessionHeaders sessionHeaders
            )
        {
            this.loginSession = loginSession;
            this.requestFactory = requestFactory;
            this.timeProvider = timeProvider;
            this.sessionHeaders = sessionHeaders;
        }


        #region IWebServiceClient

        public ConnectionType ConnectionType { get { return loginSession == null ? ConnectionType.Relay : loginSession.ConnectionType; } }
        public string HostName { get { return loginSession == null ? null : loginSession.HostName; } }
        public Uri BaseUrl { get { return loginSession == null || loginSession.LoginInfo == null ? null : loginSession.LoginInfo.BaseUrl; } }
        /// <summary>
        /// Only the cookies the session's container would send to the login base URL; null when
        /// there is no session, no login info yet, or no container.
        /// </summary>
        public CookieCollection Cookies { get
        {
            if (loginSession == null || loginSession.LoginInfo == null)
                return null;
            var container = loginSession.CookieContainer;
            return container == null ? null : container.GetCookies(loginSession.LoginInfo.BaseUrl);
        } }

        public void ResetLoginSession()
        {
            loginSession.Reset();
        }

        /// <summary>
        /// Headers added to the wrapper through AddHeader before sending are copied into every
        /// inner request it builds, including one rebuilt after a 401.
        /// </summary>
        public IWebServiceRequest CreateRequest(string method, RequestType type, string relativeUrl)
        {
            var request = new CloudDeviceRequest(this, method, type, relativeUrl);
            if (sessionHeaders != null)
                sessionHeaders.PrepareRequest(request);
            return request;
        }

        /// <summary>
        /// The tenant is ignored; the result is the same as from the three-argument overload.
        /// </summary>
        public IWebServiceRequest CreateRequest(string method, RequestType type, string relativeUrl, string tenant)
        {
            return CreateRequest(method, type, relativeUrl);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Cached login info is returned without touching lastAuthTime; the time is recorded only
        /// when a login starts, before awaiting Login, so the 401 check measures from the login's
        /// start.
        /// </summary>
        private async Task<DeviceLoginInfo> GetLoginInfo(CancellationToken cancelToken)
        {
            if (loginSession.LoginInfo != null)
                return loginSession.LoginInfo;

            lastAuthTime = timeProvider.UtcNow;

            return await loginSession.Login(cancelToken);
        }




        #endregion

        /// <summary>
        /// Nothing goes over the wire until login info exists, and because every input is kept here
        /// the inner request can be thrown away and rebuilt after a 401.
        /// </summary>
        private class CloudDeviceRequest : IWebServiceRequest
        {
            private readonly CloudDeviceClient client;
            private readonly string method;
            private readonly RequestType type;
            private readonly string relativeUrl;
            private string contentType;
            private IWebServiceRequest innerRequest;
            private MemoryStream body;
            /// <summary>
            /// Dictionary.Add throws ArgumentException when the same header name is added twice.
            /// </summary>
            private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();

            public CloudDeviceRequest(CloudDeviceClient client, string method, RequestType type, string relativeUrl)
            {
                this.client = client;
                this.method = method;
                this.type = type;
                this.relativeUrl = relativeUrl;
            }

            public string ContentType
            {
                get { return contentType; }
                // Propagates to an inner request already built; requests built later pick the
                // value up in MakeRequest.
                set
                {
                    contentType = value;
                    if (innerRequest != null)
                        innerRequest.ContentType = contentType;
                }
            }

            public async Task<Stream> GetRequestStreamAsync(CancellationToken cancelToken)
            {
                // Asking for the body stream is enough to trigger a login; the inner request built
                // here is reused by TryGetResponseAsync unless a 401 clears it.
                var info = await client.GetLoginInfo(cancelToken);
                innerRequest = MakeRequest(method, info, relativeUrl);
                // The body is kept here and written into the inner request when the response is
                // asked for, so a 401 retry, which builds a new inner request, sends it again.
                body = new MemoryStream();
                return body;
            }

            public async Task<IWebServiceResponse> GetLoginResponseAsync(CancellationToken cancelToken)
            {
                return await GetResponseAsync(cancelToken);
            }

            public async Task<IWebServiceResponse> GetResponseAsync(CancellationToken cancelToken)
            {
                try
                {
                    return await TryGetResponseAsync(cancelToken);
                }
                catch (RequestException e)
                {
                    // Only a RequestException carrying a 401 is considered for retry; other status
                    // codes, a missing code and other exception types propagate unchanged.
                    if (e.HttpStatusCode != null && e.HttpStatusCode.Value == HttpStatusCode.Unauthorized)
                    {
                        // Example: a login began 30 seconds ago and none is running, so 30 s is
                        // under the limit and the 401 is rethrown; at 90 seconds the session is
                        // reset and the request tried again. If no login ever ran, lastAuthTime is
                        // DateTime.MinValue and a retry happens.
                        var timeSinceAuth = client.timeProvider.UtcNow - client.lastAuthTime;
                        if (timeSinceAuth < MinReauthInterval && !client.loginSession.IsLoggingIn)
                        {
                            Log.WarnFormat("Got 401 Unauthorized but time since auth is {0}, not retrying", timeSinceAuth);
                            throw;
                        }
                    
                        Log.Warn("Got 401 Unauthorized, attempting to re-authenticate");

                        // Reset comes first and innerRequest is cleared so TryGetResponseAsync
                        // calls GetLoginInfo again and builds from what it returns; this second
                        // try is not wrapped, so another 401 propagates.
                        client.ResetLoginSession();
                        innerRequest = null;
                        return await TryGetResponseAsync(cancelToken);
                    }

                    throw;
                }
            }

            private async Task<IWebServiceResponse> TryGetResponseAsync(CancellationToken cancelToken)
            {
                if (innerRequest == null)
                {
                    DeviceLoginInfo info = await client.GetLoginInfo(cancelToken);
                    innerRequest = MakeRequest(method, info, relativeUrl);
                }
                // ToArray copies the whole buffer regardless of position and still works after the
                // caller has disposed the MemoryStream, as the WebClientUtils helpers do before
                // asking for the response.
                if (body != null)
                {
                    byte[] bytes = body.ToArray();
                    using (Stream stream = await innerRequest.GetRequestStreamAsync(cancelToken))
                        await stream.WriteAsync(bytes, 0, bytes.Length, cancelToken);
                }

                var response = await innerRequest.GetResponseAsync(cancelToken);
                // Set only once a response returns without throwing, so the token stays in the URL
                // up to the first success and is left out of every request built later on this
                // session.
                client.loginSession.SignOnComplete = true;
                return response;
            }

            /// <summary>
            /// Base URL is joined with ApiRoot and the relative URL for API calls, or with the
            /// relative URL alone otherwise, then the token query, content type and stored headers
            /// are applied.
            /// </summary>
            private IWebServiceRequest MakeRequest(string method, DeviceLoginInfo loginInfo, string relativeUrl)
            {
                Uri uri;

                if (type == RequestType.ApiCall)
                    uri = new Uri(UriUtils.JoinUri(loginInfo.BaseUrl.ToString(), ApiRoot, relativeUrl));
                else
                    uri = new Uri(UriUtils.JoinUri(loginInfo.BaseUrl.ToString(), relativeUrl));

                Uri loginUri;
                if (client.loginSession.SignOnComplete)
                {
                    loginUri = uri;
                }
                else
                {
                    //append the SSO token to the query string the first time we try a request
                    var query = HttpUtility.ParseQueryString(uri.Query);
                    // Sets or replaces ssotkp and keeps other parameters; a URL with query a=1
                    // ends up with a=1 plus ssotkp, encoded by the query collection's ToString.
                    query["ssotkp"] = loginInfo.SsoTokenInfo.Token;
                    loginUri = new UriBuilder(uri){Query = query.ToString()}.Uri;
                }

                // Every inner request gets the session's cookie container, so all requests on this
                // session use one cookie store.
                var request = client.requestFactory.CreateRequest(method, loginUri, client.loginSession.CookieContainer);
                if (contentType != null)
                    request.ContentType = contentType;
                foreach (var header in requestHeaders)
                {
                    request.AddHeader(header.Key, header.Value);
                }
                return request;
            }


            public void AddHeader(string headerName, string headerValue)
            {
                requestHeaders.Add(headerName, headerValue);
            }
        }

        /// <summary>
        /// Written only by GetLoginInfo when a login starts and read by the 401 handler in each
        /// request.
        /// </summary>
        private DateTime lastAuthTime;
    }
}
