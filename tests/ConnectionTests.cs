/*
 * Runs the program's connection classes end to end against the HTTP server that the test
 * collection shares. It covers cloud sign-in, company and device lists, and camera and permission
 * lookups on a recorder reached directly or through the cloud. It also covers stream tokens and
 * their renewal, and saving settings. Each test builds its own authenticator, client managers and
 * info managers from the helpers below, sharing only the headers and a reactor on the default task
 * scheduler. Asynchronous calls are waited on with .Result or .Wait(), so a failure inside one
 * surfaces as an AggregateException.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LandaTia.Core;
using LandaTia.Core.Exec;
using LandaTia.Core.Network;
using LandaTia.Video;
using LandaTia.Video.Interfaces;
using LandaTia.Video.Oscar;
using LandaTia.WebClient;
using WinSpotMonitor;
using WinSpotMonitor.Model;
using WinSpotMonitor.Network;
using ConnectionStatus = WinSpotMonitor.ConnectionStatus;
using WinSpotMonitor.Retrievers;
using WinSpotMonitor.ViewModels;
using WinSpotMonitor.ViewModels.Interfaces;
using Xunit;

namespace SpotMonitor.Tests
{
    /// <summary>
    /// The program's connection jobs beneath MainWindow, against the stand-in server.
    /// </summary>
    [Collection("stand-in server")]
    public class ConnectionTests
    {
        /// <summary>
        /// Supplied by xUnit as the collection fixture; its Url and Port point every client in
        /// these tests at the same server instance.
        /// </summary>
        private readonly StandInServer server;
        private readonly SessionHeaders headers = new SessionHeaders("SM", "1.0.0.0");
        /// <summary>
        /// Schedules work on the default thread-pool scheduler. Its TimeProvider also serves as the
        /// clock for the client factories, except where a test passes a ShiftedClock instead.
        /// </summary>
        private readonly IReactor reactor = new TaskReactor(TaskScheduler.Default);

        public ConnectionTests(StandInServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Signs in with the fixed password and fails the test at once unless the result is
        /// Success. Each caller therefore starts from a signed-in authenticator whose AuthSession
        /// it passes on.
        /// </summary>
        private UserAuthenticator SignIn(string email)
        {
            var authenticator = new UserAuthenticator(headers, server.Url);
            Assert.Equal(LoginResult.Success, authenticator.Authenticate(email, "secret", CancellationToken.None).Result);
            return authenticator;
        }

        /// <summary>
        /// The tests pass null here for recorders they reach by host, user name and password, and
        /// pass a sign-in's AuthSession for recorders named by cloud ID.
        /// </summary>
        private DvrClientManager ClientManager(IAuthSession authSession)
        {
            return new DvrClientManager(new DeviceClientFactory(TaskScheduler.Default, reactor.TimeProvider, authSession, headers),
                reactor, server.Url);
        }

        /// <summary>
        /// The camera and permission retrievers are built on the same client manager as the info
        /// manager, so all three reach a recorder through the same clients. cloudSession stays null
        /// except in the relay test.
        /// </summary>
        private DvrInfoManager InfoManager(DvrClientManager manager, string userName, ApiControls api, ICloudSession cloudSession = null)
        {
            return new DvrInfoManager(manager, new CameraRetriever(manager), new PermissionRetriever(manager), reactor, userName, cloudSession, api);
        }

        /// <summary>
        /// Points at the shared server's own port rather than a recorder's usual one, with the user
        /// and password that the direct-recorder tests expect to be accepted.
        /// </summary>
        private Dvr LocalDvr()
        {
            return new Dvr { HostName = "127.0.0.1", Port = server.Port, SecureHttp = false, UserName = "admin", Password = "dvrpass" };
        }

        [Fact]
        public void CloudSignInListsTheCompaniesAndTheirDevices()
        {
            var manager = new CloudClientManager(new CloudClientFactory(server.Url, headers))
            {
                AuthSession = SignIn("viewer@example.com").AuthSession
            };
            var api = new ApiControls();
            // GetCompanies fills api.Companies; the test expects both companies the account may
            // see, in the order the server lists them.
            api.GetCompanies(manager.GetRootCloudClient()).Wait();
            Assert.Equal(new[] { "Harbor Store", "Hill Office" }, api.Companies.Companies.Select(c => c.Name));

            // The device list is asked for through a client bound to one company, here the first
            // listed. The server answers /devices only when the company ID follows the token in
            // the X-Bearer header, after a semicolon.
            api.GetDevices(manager.GetCloudClient(api.Companies.Companies[0].ID)).Wait();
            Assert.Equal(new[] { "d2", "d1" }, api.Devices.Devices.Select(d => d.ID));
            Assert.True(api.Devices.Devices[0].InService);
        }

        [Fact]
        public void SignInReportsMfaAndWrongPasswordsAndNeedsAnEmail()
        {
            var authenticator = new UserAuthenticator(headers, server.Url);
            // An account that needs an MFA code gives MfaCodeRequired rather than Failed when no
            // code is sent. The next three calls fail on a wrong password, an empty email and a
            // name that is no account email.
            Assert.Equal(LoginResult.MfaCodeRequired, authenticator.Authenticate("mfa@example.com", "secret", CancellationToken.None).Result);
            Assert.Equal(LoginResult.Failed, authenticator.Authenticate("viewer@example.com", "wrong", CancellationToken.None).Result);
            Assert.Equal(LoginResult.Failed, authenticator.Authenticate("", "secret", CancellationToken.None).Result);
            Assert.Equal(LoginResult.Failed, authenticator.Authenticate("admin", "secret", CancellationToken.None).Result);
            // Failed attempts leave AuthSession null, so a failed sign-in cannot be mistaken for a
            // session.
            Assert.Null(authenticator.AuthSession);
        }

        [Fact]
        public void CameraListOfARecorderOnThisPcAndThroughTheCloud()
        {
            var api = new ApiControls();
            var factory = new DeviceClientFactory(TaskScheduler.Default, reactor.TimeProvider, null, headers);
            // A client made straight from the factory with the recorder's own credentials. The
            // states expected show that a camera out of service is still listed, as the third
            // entry.
            api.GetCameras(factory.CreateDirectClient("127.0.0.1", server.Port, false, new DotNetCredential("admin", "dvrpass"))).Wait();
            Assert.Equal(new[] { "InService", "InService", "OutOfService" }, api.Cameras.Cameras.Select(c => c.State));
            Assert.Equal("HIGH", api.Cameras.Cameras[1].Streams[0].StreamName);

            DvrClientManager manager = ClientManager(SignIn("viewer@example.com").AuthSession);
            // A cloud recorder is given by CloudId and CompanyId with no host or password. The
            // manager therefore has to reach it with the sign-in's AuthSession.
            var dvr = new Dvr { UserName = "viewer@example.com", CloudId = "d1", CompanyId = "c1" };
            IWebServiceClient client = manager.GetWebServiceClient(dvr);
            // Permissions are stored on the Dvr object itself; the next assertion reads them from
            // there.
            Assert.Equal(ConnectionStatus.Valid, new PermissionRetriever(manager).RetrieveDvrPermissionsAsync(dvr).Result.Status);
            Assert.Contains("VIDEO_LIVE", dvr.Permissions);
            api.GetCameras(client).Wait();
            Assert.Equal(3, api.Cameras.Cameras.Count);

            // A recorder that answers with no permissions at all.
            var tagless = new Dvr { HostName = "127.0.0.1", Port = server.Port, SecureHttp = false, UserName = "installer", Password = "setuppass" };
            // A recorder whose permission list is empty still comes back Valid, so no tags is not
            // treated as an error.
            Assert.Equal(ConnectionStatus.Valid, new PermissionRetriever(ClientManager(null)).RetrieveDvrPermissionsAsync(tagless).Result.Status);
        }

        [Fact]
        public void AWebServerThatIsNoRecorderIsReportedAsNone()
        {
            // FreePort gives a port apart from the shared server's, so this bare listener does not
            // clash with it.
            int port = StandInServer.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // A background thread cannot keep the test process alive. The catch keeps a failed
            // GetContext from ending the loop, and once Stop has run IsListening is false and the
            // loop ends.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        // No recorder API here: cameras are not found and the rest is a web page.
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/api/cameras" ? 404 : 200;
                        byte[] page = System.Text.Encoding.UTF8.GetBytes("<html>not a recorder</html>");
                        context.Response.OutputStream.Write(page, 0, page.Length);
                        context.Response.Close();
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            try
            {
                var client = new DeviceClientFactory(TaskScheduler.Default, reactor.TimeProvider, null, headers)
                    .CreateDirectClient("127.0.0.1", port, false, new DotNetCredential("admin", "dvrpass"));
                // Asked directly, the client turns the 404 into an exception whose message carries
                // the status code.
                var error = Assert.Throws<AggregateException>(() => new ApiControls().GetCameras(client).Wait());
                Assert.Contains("404", error.InnerException.Message);

                DvrClientManager manager = ClientManager(null);
                var dvr = new Dvr { HostName = "127.0.0.1", Port = port, SecureHttp = false, UserName = "admin", Password = "dvrpass" };
                // Through the info manager the same failure does not throw. It comes back as a
                // result with status Error and an empty camera list.
                DvrInfo info = InfoManager(manager, "admin", new ApiControls()).RetrieveDvrInfoAsync(dvr).Result;
                Assert.Equal(ConnectionStatus.Error, info.Status);
                Assert.Empty(info.Cameras);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void DvrInformationAndStreamTokensForTheDisplays()
        {
            DvrClientManager manager = ClientManager(null);
            DvrInfoManager dvrInfoManager = InfoManager(manager, "admin", new ApiControls());
            Dvr dvr = LocalDvr();
            // Set from the status-changed callback. The test allows that callback up to five
            // seconds after RetrieveDvrInfoAsync has returned.
            var changed = new ManualResetEventSlim();
            dvrInfoManager.RegisterStatusChanged(dvr, (s, status) => changed.Set());

            DvrInfo info = dvrInfoManager.RetrieveDvrInfoAsync(dvr).Result;
            Assert.Equal(ConnectionStatus.Valid, info.Status);
            Assert.Equal(VideoConnectionType.Direct, info.ConnectionType);
            Assert.True(changed.Wait(5000));
            ICameraData camera = info.Cameras.Single(c => c.Id == "cam1");
            Assert.Equal(CameraStatus.Ok, camera.Status);
            // The low-quality stream URL is taken as the recorder reports it, host and path
            // unchanged.
            Assert.Equal("rtsp://127.0.0.1/cam1/low", camera.GetStream(StreamName.LOW_QUALITY).StreamUrl);

            // The clock starts with no shift, so the first two requests fall within one token
            // lifetime.
            var clock = new ShiftedClock();
            var tokens = new StreamTokenRetrieverFactory(dvrInfoManager, manager, TaskScheduler.Default, clock);
            var endpoint = new IPEndPoint(IPAddress.Loopback, server.Port);
            string first = Token(tokens.createRequester("cam1", endpoint));
            // The server makes a new random token on every gettoken call. Equal tokens therefore
            // show that the second requester was answered from the first token without asking the
            // server again.
            Assert.Equal(first, Token(tokens.createRequester("cam1", endpoint)));
            // Moving the clock two minutes ahead makes the kept token count as expired, so the
            // next request fetches a new one. This relies on the lifetime the server reports being
            // shorter than that shift.
            clock.Shift = TimeSpan.FromMinutes(2);
            string renewed = Token(tokens.createRequester("cam1", endpoint));
            Assert.NotEqual(first, renewed);
            // An unknown camera ID gets no requester at all, rather than one that fails later.
            Assert.Null(tokens.createRequester("no-such-camera", endpoint));

            // A cloud recorder's camera of the same id has a token of its own.
            var cloudDvr = new Dvr { UserName = "viewer@example.com", CloudId = "d1", CompanyId = "c1" };
            // A requester built directly for the cloud recorder asks the server itself, so it gets
            // a fresh random token even though the camera ID is also cam1.
            Assert.NotEqual(renewed, Token(new StreamTokenRetriever(ClientManager(SignIn("viewer@example.com").AuthSession), cloudDvr, "cam1", TaskScheduler.Default, clock)));
        }

        [Fact]
        public void ATokenRequestThatKeepsFailingIsAnsweredAsFailed()
        {
            DvrClientManager manager = ClientManager(null);
            DvrInfoManager dvrInfoManager = InfoManager(manager, "admin", new ApiControls());
            Dvr dvr = LocalDvr();
            // Camera info is first read with the right password. Then the password changes, and
            // ReportDvrChanged tells the manager, so later token requests use credentials the
            // server rejects.
            dvrInfoManager.RetrieveDvrInfoAsync(dvr).Wait();
            dvr.Password = "changed";
            manager.ReportDvrChanged(dvr);

            var answered = new TaskCompletionSource<bool>();
            new StreamTokenRetrieverFactory(dvrInfoManager, manager, TaskScheduler.Default, reactor.TimeProvider)
                .createRequester("cam2", new IPEndPoint(IPAddress.Loopback, server.Port))
                .RequestStreamToken((success, token, expiry) => answered.SetResult(success));
            // The requester must answer within ten seconds, and with success false, instead of
            // leaving the caller waiting.
            Assert.True(answered.Task.Wait(10000));
            Assert.False(answered.Task.Result);
        }

        [Fact]
        public void CloudRecordersOnlyReachableByRelayAreRefused()
        {
            var api = new ApiControls();
            UserAuthenticator authenticator = SignIn("viewer@example.com");
            var cloud = new CloudClientManager(new CloudClientFactory(server.Url, headers)) { AuthSession = authenticator.AuthSession };
            api.GetDevices(cloud.GetCloudClient("c1")).Wait();
            DvrClientManager manager = ClientManager(authenticator.AuthSession);
            // Both objects are disposed when the block ends. The session gets the sign-in's
            // AuthSession and the headers' session ID. It also gets a STUN host under the reserved
            // .invalid domain, which never resolves.
            using (var container = new OscarContextContainer())
            using (var cloudSession = new CloudSession(container.OscarContext, server.Url, authenticator.AuthSession, headers.SessionId, "stun.invalid"))
            {
                // As MainWindow joins them: the relayed recorder gets a peer attempt first, which
                // the engine's stand-in answers with the relay route.
                DvrInfoManager dvrInfoManager = InfoManager(manager, "viewer@example.com", api, cloudSession);

                // The server answers the localImg probe only for devices it marks local. This
                // recorder is expected to be reached over a Local connection with all three
                // cameras listed.
                DvrInfo local = dvrInfoManager.RetrieveDvrInfoAsync(new Dvr { UserName = "viewer@example.com", CloudId = "d1", CompanyId = "c1" }).Result;
                Assert.Equal(ConnectionStatus.Valid, local.Status);
                Assert.Equal(VideoConnectionType.Local, local.ConnectionType);
                Assert.Equal(3, local.Cameras.Count);

                // A recorder reachable only by relay is expected to end with status Error and
                // connection type Relay. It is refused rather than connected.
                DvrInfo relayed = dvrInfoManager.RetrieveDvrInfoAsync(new Dvr { UserName = "viewer@example.com", CloudId = "d2", CompanyId = "c1" }).Result;
                Assert.Equal(ConnectionStatus.Error, relayed.Status);
                Assert.Equal(VideoConnectionType.Relay, relayed.ConnectionType);
            }
        }

        [Fact]
        public void SettingsKeepThePasswordProtectedThroughSaveAndLoad()
        {
            var config = new Config { Username = "viewer@example.com", Password = "secret", CloudUrl = server.Url.ToString(), ConnectionType = ConnectType.Cloud };
            var display = new Display { Enabled = true, Monitor = "Monitor 1" };
            display.Panes.Add(new Pane { Division = "9 Camera Division", Delay = 20 });
            display.Panes[0].Cameras.Add(new Camera { Id = "cam1", Name = "Entrance", Position = "2", StreamName = "high" });
            config.Displays.Add(display);

            // As Config.Save writes and Config.Load reads "Spot Monitor.xml" (their MessageBox is WPF).
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Config));
            var text = new System.IO.StringWriter();
            serializer.Serialize(text, config);
            // The serialized XML must not contain the password text, yet loading gives it back.
            // Config therefore writes the password in another form and turns it back when read.
            Assert.DoesNotContain("secret", text.ToString());
            var loaded = (Config)serializer.Deserialize(new System.IO.StringReader(text.ToString()));

            Assert.Equal("secret", loaded.Password);
            Assert.Equal(ConnectType.Cloud, loaded.ConnectionType);
            Assert.Equal("9 Camera Division", loaded.Displays[0].Panes[0].Division);
            Assert.Equal("Entrance", loaded.Displays[0].Panes[0].Cameras[0].Name);
            // A fresh Config has a null password, not an empty string.
            Assert.Null(new Config().Password);
        }

        /// <summary>
        /// Turns the callback into a value. It waits up to ten seconds, fails the test on a timeout
        /// or an unsuccessful answer, and otherwise returns the token.
        /// </summary>
        private static string Token(IStreamTokenRequester requester)
        {
            var answer = new TaskCompletionSource<string>();
            requester.RequestStreamToken((success, token, expiry) => answer.SetResult(success ? token : null));
            Assert.True(answer.Task.Wait(10000));
            Assert.NotNull(answer.Task.Result);
            return answer.Task.Result;
        }
    }

    /// <summary>
    /// Clock for the token tests that can be moved ahead by setting Shift. The shift is added to
    /// both Now and UtcNow, so either reading sees the same jump.
    /// </summary>
    internal class ShiftedClock : ITimeProvider
    {
        public TimeSpan Shift;

        public DateTime Now
        {
            get { return DateTime.Now + Shift; }
        }

        public DateTime UtcNow
        {
            get { return DateTime.UtcNow + Shift; }
        }
    }
}
