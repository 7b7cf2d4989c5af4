/*
 * Checks a user name and password, sending any name that contains '@' to a cloud login endpoint
 * and keeping the returned token as the current AuthSession. Authenticate picks the path from the
 * user name and the isCloud flag. LogIntoCloudAccount builds a GET request with basic credentials
 * and session headers, deserializes the JSON reply and maps each kind of failure to a LoginResult.
 * AuthSession is replaced only by a successful cloud login, so it keeps its earlier value after
 * any failure.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using LandaTia.Core;
using WinSpotMonitor.ViewModels.Interfaces;
using LandaTia.Core.Network;
using LandaTia.WebClient;
using Newtonsoft.Json;

namespace WinSpotMonitor.ViewModels
{
    class UserAuthenticator : IUserAuthenticator
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UserAuthenticator));
        private readonly IWebServiceRequestFactory requestFactory;
        private readonly SessionHeaders sessionHeaders;
        private readonly Uri cloudUrl;
        /// <summary>
        /// Sent with the value "true" on every cloud login request.
        /// </summary>
        private const string MfaForcedField = "X-MFA-E";

        /// <summary>
        /// Manages storing and verifying authentication with a system.
        /// </summary>
        /// <param name="sessionHeaders">Specialized headers used to keep track of a session. Needed for Shield login</param>
        /// <param name="cloudUrl">The Uri of the Cloud server. This is used to verify credentials and get associated systems. Needed for Shield login.</param>
        public UserAuthenticator(SessionHeaders sessionHeaders, Uri cloudUrl)
        {
            requestFactory = new BasicClientRequestFactory();

            this.sessionHeaders = sessionHeaders;
            this.cloudUrl = cloudUrl;
        }

        public IAuthSession AuthSession { get; private set; }

        public async Task<LoginResult> Authenticate(string userName, string password, CancellationToken cancelToken, bool isCloud = true)
        {
            // Null inputs become empty strings, so only an empty user name fails here; an empty
            // password is passed on.
            userName = userName ?? "";
            password = password ?? "";

            if (string.IsNullOrEmpty(userName))
            {
                return LoginResult.Failed;
            }
            else if (userName.Contains("@"))
            {
                // Any name containing '@' takes the cloud path whatever isCloud is.
                return await LogIntoCloudAccount(userName, password, cancelToken);
            }
            else if (!isCloud)
            {
                // With isCloud false, any non-empty name without '@' returns Success without
                // sending a request.
                return LoginResult.Success;
            }
            else
            {
                return LoginResult.Failed;
            }
        }

        private async Task<LoginResult> LogIntoCloudAccount(string userName, string password, CancellationToken cancelToken)
        {
            var request = requestFactory.CreateRequest("GET",
                UriUtils.JoinUri(cloudUrl, "/api/login/token"),
                new NetworkCredential(userName, password));
            // The shared session headers are applied before the MFA header is added.
            sessionHeaders.PrepareRequest(request);

            // Force MFA sign in, if configured
            request.AddHeader(MfaForcedField, "true");

            try
            {
                var data = await WebClientUtils.GetResponseString(request, cancelToken);
                // A cancellation requested after the response arrives still throws here, and the
                // general catch turns it into a logged Failed.
                cancelToken.ThrowIfCancellationRequested();

                var json = JsonConvert.DeserializeObject<LoginResponseDto>(data);
                AuthSession = new TokenAuthSession(json.Content.Token);

                return LoginResult.Success;
            }
            catch (RequestException)
            {
                return LoginResult.Failed;
            }
            catch (ArgumentException)
            {
                // ArgumentException and JsonException both map to ProtocolError, separate from a
                // rejected login.
                return LoginResult.ProtocolError;
            }
            catch (JsonException)
            {
                return LoginResult.ProtocolError;
            }
            catch (MfaLoginException)
            {
                return LoginResult.MfaCodeRequired;
            }
            catch (Exception ex)
            {
                // Any exception not listed above is logged with its message and reported as
                // Failed.
                Log.ErrorFormat("Authentication error: " + ex.Message);
                return LoginResult.Failed;
            }
        }

        private IWebServiceRequest CreateRequest(string method, string path, string username, string password)
        {
            // Builds the same authenticated, header-prepared request for any method and path under
            // cloudUrl.
            var request = requestFactory.CreateRequest(method,
                UriUtils.JoinUri(cloudUrl, path),
                new NetworkCredential(username, password));
            sessionHeaders.PrepareRequest(request);
            return request;
        }

        private class LoginResponseDto
        {
            /// <summary>
            /// The login reply carries the token under content.token; Error is deserialized but
            /// never read here.
            /// </summary>
            [JsonProperty(PropertyName = "content")]
            public LoginContentDto Content { get; set; }

            [JsonProperty(PropertyName = "error")]
            public string Error { get; set; }
        }

        private class LoginContentDto
        {
            [JsonProperty(PropertyName = "token")]
            public string Token { get; set; }
        }
    }
}
