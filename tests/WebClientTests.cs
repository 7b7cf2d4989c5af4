/*
 * Exercises the cloud and device web clients against the shared StandInServer. Login fetches a
 * cloud token over basic credentials, and the tests build clients from it to list companies and
 * devices. Other clients reach devices directly, through the cloud, by relay or by manual NAT, and
 * further tests show how failures, cancellation, redirects and expired device sessions surface.
 * One SessionHeaders is handed to every request, so the session id it records can be compared
 * between calls. Blocking on .Result or Wait wraps failures in AggregateException, which Failure
 * unwraps.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LandaTia.Core;
using LandaTia.Core.Network;
using LandaTia.WebClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SpotMonitor.Tests
{
    [Collection("stand-in server")]
    public class WebClientTests
    {
        private readonly StandInServer server;
        /// <summary>
        /// Shared by every request of one test; it records the SessionId the server hands out.
        /// </summary>
        private readonly SessionHeaders headers = new SessionHeaders("SM", "1.0.0.0");

        public WebClientTests(StandInServer server)
        {
            this.server = server;
        }

        private string Login(string email, string password)
        {
            // The token is read from content.token of the JSON reply, and a refused login throws
            // from .Result as AggregateException.
            IWebServiceRequest request = new BasicClientRequestFactory().CreateRequest("GET",
                UriUtils.JoinUri(server.Url, "/api/login/token"), new NetworkCredential(email, password));
            headers.PrepareRequest(request);
            request.AddHeader("X-MFA-E", "true");
            string json = WebClientUtils.GetResponseString(request, CancellationToken.None).Result;
            return (string)JObject.Parse(json)["content"]["token"];
        }

        private static Exception Failure(Func<Task> call)
        {
            // Works both when call throws AggregateException itself, as Login does through .Result
            // before Task.FromResult is reached, and when the returned task faults on Wait; either
            // way the inner exception is returned.
            AggregateException e = Assert.Throws<AggregateException>(() => call().Wait());
            return e.InnerException;
        }

        [Fact]
        public void CloudClientListsCompaniesThenDevicesAndKeepsTheSession()
        {
            var factory = new CloudClientFactory(server.Url, headers);
            var auth = new TokenAuthSession(Login("viewer@example.com", "secret"));

            IWebServiceClient root = factory.CreateClient(auth);
            // The first API call makes the server issue a session id, which headers keeps.
            JObject companies = JObject.Parse(WebClientUtils.GetResponseString(root, RequestType.ApiCall, "/companies", CancellationToken.None).Result);
            Assert.Equal(new[] { "c1", "c2" }, companies["content"].Select(c => (string)c["id"]));
            string session = headers.SessionId;
            Assert.NotEqual("", session);

            IWebServiceClient company = factory.CreateClient(auth, "c2");
            using (var reader = new StreamReader(WebClientUtils.GetResponseStream(company, RequestType.ApiCall, "/devices", CancellationToken.None).Result))
            {
                Assert.Equal("d3", (string)JObject.Parse(reader.ReadToEnd())["content"][0]["id"]);
            }
            // A second client built from the same headers reuses that session instead of getting a
            // new one.
            Assert.Equal(session, headers.SessionId);

            // Null headers still give a working client.
            IWebServiceClient noHeaders = new CloudServiceClient(server.Url, auth, null, "c2");
            Assert.Contains("d3", WebClientUtils.GetResponseString(noHeaders, RequestType.ApiCall, "/devices", CancellationToken.None).Result);
        }

        [Fact]
        public void CloudDeviceClientLogsInThroughTheCloudAndThenUsesItsCookies()
        {
            var factory = new DeviceClientFactory(TaskScheduler.Default, new RealTimeProvider(),
                new TokenAuthSession(Login("viewer@example.com", "secret")), headers);

            // d1 is reached directly and leaves a DVRSESSION cookie for the following /cameras
            // request. d2 is reached only through the relay, and d3 of company c2 by manual NAT,
            // with a factory of its own.
            IWebServiceClient device = factory.CreateCloudClient(server.Url, "d1", "c1");
            JObject tags = JObject.Parse(WebClientUtils.GetResponseString(device, RequestType.ApiCall, "/perms/tags", CancellationToken.None).Result);
            Assert.Contains("VIDEO_LIVE", tags["content"].Values<string>());
            Assert.Equal(ConnectionType.Direct, device.ConnectionType);
            Assert.Contains(device.Cookies.Cast<Cookie>(), c => c.Name == "DVRSESSION");
            JObject cameras = JObject.Parse(WebClientUtils.GetResponseString(device, RequestType.ApiCall, "/cameras", CancellationToken.None).Result);
            Assert.Equal(3, cameras["content"].Count());

            IWebServiceClient relayed = factory.CreateCloudClient(server.Url, "d2", "c1");
            WebClientUtils.GetResponseString(relayed, RequestType.ApiCall, "/perms/tags", CancellationToken.None).Wait();
            Assert.Equal(ConnectionType.Relay, relayed.ConnectionType);

            var otherCompany = new DeviceClientFactory(TaskScheduler.Default, new RealTimeProvider(),
                new TokenAuthSession(Login("viewer@example.com", "secret")), headers).CreateCloudClient(server.Url, "d3", "c2");
            WebClientUtils.GetResponseString(otherCompany, RequestType.ApiCall, "/perms/tags", CancellationToken.None).Wait();
            Assert.Equal(ConnectionType.ManualNat, otherCompany.ConnectionType);
        }

        [Fact]
        public void ALoginForgottenByResetLeavesTheNextLoginItsResultAndTheReplyKeepsWholeValues()
        {
            var clock = new ShiftedClock();
            var session = new CloudDeviceLoginSession(new CloudServiceClient(server.Url,
                new TokenAuthSession(Login("viewer@example.com", "secret")), headers, "c1"), "d1", TaskScheduler.Default, clock);
            // The first login is abandoned by Reset and must fault; the next login, with the clock
            // ten seconds on, becomes LoginInfo.
            Task<DeviceLoginInfo> forgotten = session.Login(CancellationToken.None);
            session.Reset();
            clock.Shift = TimeSpan.FromSeconds(10);
            DeviceLoginInfo info = session.Login(CancellationToken.None).Result;
            Assert.Same(info, session.LoginInfo);
            Assert.True(forgotten.IsFaulted);

            DeviceLoginInfo reply = InternalUtils.ParseLoginResponse(StreamUtils.MakeStream("dvr.example\n$PROTOCOL=https\n$SSOTKP=abc==\n"), true);
            Assert.Equal("abc==", reply.SsoTokenInfo.Token);
            Assert.Equal("https://dvr.example/", reply.SsoTokenInfo.HostBase);
        }

        [Fact]
        public void DirectDeviceClientUsesItsCredentials()
        {
            var factory = new DeviceClientFactory(TaskScheduler.Default, new RealTimeProvider(), null, headers);
            // Direct client on the server's own port with the DVR credentials; the token reply
            // carries expires 60.
            IWebServiceClient device = factory.CreateDirectClient("127.0.0.1", server.Port, false, new DotNetCredential("admin", "dvrpass"));
            JObject token = JObject.Parse(WebClientUtils.GetResponseString(device, RequestType.ApiCall, "/cameras/cam1/gettoken", CancellationToken.None).Result);
            Assert.Equal(60, (int)token["content"]["expires"]);

            // A wrong password surfaces as RequestException with 401.
            IWebServiceClient wrong = factory.CreateDirectClient("127.0.0.1", server.Port, false, new DotNetCredential("admin", "nope"));
            var error = Assert.IsType<RequestException>(Failure(() => WebClientUtils.GetResponseString(wrong, RequestType.ApiCall, "/cameras", CancellationToken.None)));
            Assert.Equal(HttpStatusCode.Unauthorized, error.HttpStatusCode);
        }

        [Fact]
        public void RequestsMapFailuresToTheirExceptions()
        {
            // Login failures map by account: a wrong password gives 401, the mfa account gives
            // MfaCodeRequired and the setup account gives MfaConfigRequired.
            Assert.Equal(HttpStatusCode.Unauthorized,
                Assert.IsType<RequestException>(Failure(() => Task.FromResult(Login("viewer@example.com", "wrong")))).HttpStatusCode);
            Assert.Equal(MfaLoginExceptionStatus.MfaCodeRequired,
                Assert.IsType<MfaLoginException>(Failure(() => Task.FromResult(Login("mfa@example.com", "secret")))).Status);
            Assert.Equal(MfaLoginExceptionStatus.MfaConfigRequired,
                Assert.IsType<MfaLoginException>(Failure(() => Task.FromResult(Login("setup@example.com", "secret")))).Status);

            var missing = new BasicClientRequest("GET", server.Url, "/nothing");
            // An unknown path gives 404 as a RequestException.
            Assert.Equal(HttpStatusCode.NotFound, Assert.IsType<RequestException>(Failure(() => missing.GetResponseAsync(CancellationToken.None))).HttpStatusCode);

            // Nothing listens on port 1, so the connection fails, and that is still reported as
            // RequestException.
            var noServer = new BasicClientRequest("GET", new Uri("http://127.0.0.1:1/"), "/api/companies");
            Assert.IsType<RequestException>(Failure(() => noServer.GetResponseAsync(CancellationToken.None)));

            var canceled = new CancellationTokenSource();
            canceled.Cancel();
            var request = new BasicClientRequest("GET", server.Url, "/api/companies");
            // A token cancelled before the call faults with OperationCanceledException or a
            // subclass of it, hence IsAssignableFrom.
            Assert.IsAssignableFrom<OperationCanceledException>(Failure(() => request.GetResponseAsync(canceled.Token)));
        }

        [Fact]
        public void AnExpiredDeviceSessionIsRenewedOnlyAMinuteAfterTheLastLogin()
        {
            var clock = new ShiftedClock();
            IWebServiceClient device = new DeviceClientFactory(TaskScheduler.Default, clock,
                new TokenAuthSession(Login("viewer@example.com", "secret")), headers).CreateCloudClient(server.Url, "d3", "c2");
            WebClientUtils.GetResponseString(device, RequestType.ApiCall, "/perms/tags", CancellationToken.None).Wait();
            // The wait lets the device session expire on the server, so the next call is refused
            // with 401.
            Thread.Sleep(1500);

            // The client does not log in again here, because less than a minute has passed on its
            // clock since the last login.
            var error = Assert.IsType<RequestException>(Failure(() =>
                WebClientUtils.GetResponseString(device, RequestType.ApiCall, "/perms/tags", CancellationToken.None)));
            Assert.Equal(HttpStatusCode.Unauthorized, error.HttpStatusCode);

            // Two minutes on the clock passes that minute, so the refused call now brings a new
            // login and succeeds.
            clock.Shift = TimeSpan.FromMinutes(2);
            JObject tags = JObject.Parse(WebClientUtils.GetResponseString(device, RequestType.ApiCall, "/perms/tags", CancellationToken.None).Result);
            Assert.Equal("VIDEO_LIVE", (string)tags["content"][0]);
        }

        [Fact]
        public void RedirectsAreFollowed()
        {
            var listener = new HttpListener();
            int port = StandInServer.FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            try
            {
                // Answers the one request it receives with a 302 to the server's /api/companies.
                listener.BeginGetContext(result =>
                {
                    HttpListenerContext context = listener.EndGetContext(result);
                    context.Response.StatusCode = 302;
                    context.Response.AddHeader("Location", new Uri(server.Url, "/api/companies").ToString());
                    context.Response.Close();
                }, null);
                var request = new BasicClientRequest("GET", new Uri("http://127.0.0.1:" + port + "/moved"));
                // The cloud token is applied so the redirected request is authorised at the
                // server.
                new TokenAuthSession(Login("viewer@example.com", "secret")).Apply(request, null);
                IWebServiceResponse response = request.GetResponseAsync(CancellationToken.None).Result;
                // Only the server answers with JSON, so this content type shows the redirect was
                // followed.
                Assert.Equal("application/json", response.ContentType);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
