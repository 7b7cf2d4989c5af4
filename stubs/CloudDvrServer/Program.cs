// Stand-in for the two servers Spot Monitor talks to and that cannot be had here: the cloud
// service (sign-in, companies, devices, device login) and the DVR devices (cameras, permission
// tags, stream tokens), reached directly or through the cloud's device login. It answers on
// http://127.0.0.1:<port>/ from its data file (accounts, companies, devices with their users,
// tags and cameras) and checks every request as those servers do.
//
//   mono CloudDvrServer.exe <port> [data.json]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CloudDvrServer
{
    public class Program
    {
        private const string Realm = "Basic realm=\"Spot Monitor stand-in\"";
        private const string SessionHeader = "X-Session-ID";
        private const string DeviceCookie = "DVRSESSION";

        private readonly JObject data;
        private readonly ConcurrentDictionary<string, JObject> bearerTokens = new ConcurrentDictionary<string, JObject>();
        private readonly ConcurrentDictionary<string, bool> sessions = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, Tuple<JObject, DateTime>> deviceLogins =
            new ConcurrentDictionary<string, Tuple<JObject, DateTime>>();

        public Program(JObject data)
        {
            this.data = data;
        }

        public static void Main(string[] args)
        {
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            var server = new Program(JObject.Parse(File.ReadAllText(dataFile)));
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", int.Parse(args[0])));
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:{0}/", args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => server.Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                int api = path.IndexOf("/api/", StringComparison.Ordinal);
                if (path.StartsWith("/apix/"))
                {
                    JObject device = DeviceOfLogin(context.Request);
                    if (device == null)
                        Send(context, 401, "text/plain", "not logged in");
                    else
                        Dvr(context, device, path.Substring(5));
                }
                else if (api >= 0)
                {
                    string call = path.Substring(api + 4);
                    if (call == "/login/token")
                        Login(context);
                    else if (call == "/companies" || call == "/devices" || call.StartsWith("/device/login/"))
                        Cloud(context, call);
                    else
                        DirectDvr(context, call);
                }
                else
                {
                    Send(context, 404, "text/plain", "not found");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Send(context, 500, "text/plain", e.Message);
            }
        }

        private static string[] BasicCredentials(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic "))
                return null;
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
            int colon = pair.IndexOf(':');
            return colon < 0 ? null : new[] { pair.Substring(0, colon), pair.Substring(colon + 1) };
        }

        private void Login(HttpListenerContext context)
        {
            string[] credentials = BasicCredentials(context.Request);
            JObject account = credentials == null ? null : ((JArray)data["accounts"]).Cast<JObject>()
                .FirstOrDefault(a => (string)a["email"] == credentials[0] && (string)a["password"] == credentials[1]);
            if (account == null)
            {
                Send(context, 401, "text/plain", "", "WWW-Authenticate", Realm);
                return;
            }
            string mfa = (string)account["mfa"];
            if (mfa == "config")
            {
                Send(context, 401, "text/plain", "", "WWW-Authenticate", "X-MFA-CONFIG");
                return;
            }
            if (mfa == "code" && context.Request.Headers["X-MFA-Token"] != (string)account["mfaCode"])
            {
                Send(context, 401, "text/plain", "", "WWW-Authenticate", "X-MFA");
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            bearerTokens[token] = account;
            SendJson(context, new JObject { { "content", new JObject { { "token", token } } }, { "error", null } });
        }

        private void Cloud(HttpListenerContext context, string call)
        {
            string header = context.Request.Headers["Authorization"] ?? "";
            string[] bearer = header.StartsWith("X-Bearer ") ? header.Substring(9).Split(';') : new string[0];
            JObject account;
            if (bearer.Length == 0 || !bearerTokens.TryGetValue(bearer[0], out account))
            {
                Send(context, 401, "text/plain", "", "WWW-Authenticate", "X-Bearer");
                return;
            }
            string session = context.Request.Headers[SessionHeader];
            if (session != null && !sessions.ContainsKey(session))
            {
                Send(context, 401, "text/plain", "unknown session");
                return;
            }
            if (session == null)
            {
                session = Guid.NewGuid().ToString("N");
                sessions[session] = true;
            }
            context.Response.AddHeader(SessionHeader, session);

            if (call == "/companies")
            {
                var companies = new JArray(((JArray)data["companies"])
                    .Where(c => account["companies"].Any(id => (string)id == (string)c["id"])));
                SendJson(context, new JObject { { "content", companies } });
                return;
            }
            string companyId = bearer.Length > 1 ? bearer[1] : null;
            if (companyId == null || !account["companies"].Any(id => (string)id == companyId))
            {
                Send(context, 403, "text/plain", "no such company for this account");
                return;
            }
            var devices = ((JArray)data["devices"]).Cast<JObject>().Where(d => (string)d["companyId"] == companyId).ToList();
            if (call == "/devices")
            {
                var content = new JArray(devices.Select(d => new JObject
                {
                    { "name", d["name"] }, { "id", d["id"] }, { "host", d["host"] }, { "port", d["port"] },
                    { "rvtSeconds", d["rvtSeconds"] }, { "expired", d["expired"] }, { "inService", d["inService"] },
                    { "connectSettings", d["connectSettings"] }
                }));
                SendJson(context, new JObject { { "content", content } });
                return;
            }
            string[] parts = call.Substring("/device/login/".Length).Split('/');
            JObject device = devices.FirstOrDefault(d => (string)d["id"] == parts[0]);
            if (device == null)
            {
                Send(context, 404, "text/plain", "no such device");
            }
            else if (parts.Length > 1 && parts[1] == "localImg")
            {
                if ((bool?)device["local"] == true)
                    Send(context, 200, "image/png", "\u0089PNG");
                else
                    Send(context, 404, "text/plain", "not on this network");
            }
            else
            {
                string sso = Guid.NewGuid().ToString("N");
                string cookie = Guid.NewGuid().ToString("N");
                deviceLogins[sso] = deviceLogins[cookie] = Tuple.Create(device, DateTime.UtcNow);
                var text = new StringBuilder();
                text.Append(context.Request.Url.Authority).Append('\n');
                text.Append("$PROTOCOL=http\n");
                text.Append("$SSOTKP=").Append(sso).Append('\n');
                text.Append(DeviceCookie).Append('=').Append(cookie).Append('\n');
                if ((bool?)device["manualNat"] == true)
                    text.Append("RELAY_SESSION=local\n");
                Send(context, 200, "text/plain", text.ToString());
            }
        }

        /// <summary>
        /// The device of a login's sso token or cookie, while its session lasts (sessionSeconds).
        /// </summary>
        private JObject DeviceOfLogin(HttpListenerRequest request)
        {
            Cookie cookie = request.Cookies[DeviceCookie];
            string key = request.QueryString["ssotkp"] ?? (cookie == null ? null : cookie.Value);
            Tuple<JObject, DateTime> login;
            if (key == null || !deviceLogins.TryGetValue(key, out login))
                return null;
            double? lasts = (double?)login.Item1["sessionSeconds"];
            return lasts == null || (DateTime.UtcNow - login.Item2).TotalSeconds < lasts ? login.Item1 : null;
        }

        /// <summary>
        /// A device reached directly: the user is "name", or "name..companyId" for a cloud device.
        /// </summary>
        private void DirectDvr(HttpListenerContext context, string call)
        {
            string[] credentials = BasicCredentials(context.Request);
            if (credentials == null)
            {
                Send(context, 401, "text/plain", "", "WWW-Authenticate", Realm);
                return;
            }
            string user = credentials[0];
            string companyId = null;
            int separator = user.IndexOf("..", StringComparison.Ordinal);
            if (separator >= 0)
            {
                companyId = user.Substring(separator + 2);
                user = user.Substring(0, separator);
            }
            JObject device = ((JArray)data["devices"]).Cast<JObject>().FirstOrDefault(d =>
                (companyId == null || (string)d["companyId"] == companyId) && (string)d["users"][user] == credentials[1]);
            if (device == null)
                Send(context, 401, "text/plain", "", "WWW-Authenticate", Realm);
            else
                Dvr(context, device, call);
        }

        private void Dvr(HttpListenerContext context, JObject device, string call)
        {
            string[] parts = call.Trim('/').Split('/');
            if (call == "/cameras")
            {
                var cameras = new JArray(device["cameras"].Select(c => new JObject
                {
                    { "id", c["id"] }, { "name", c["name"] }, { "state", c["state"] }, { "status", c["status"] },
                    { "namedCameraStreams", c["streams"] }
                }));
                SendJson(context, new JObject { { "content", cameras } });
            }
            else if (call == "/perms/tags")
            {
                SendJson(context, new JObject { { "content", device["tags"] } });
            }
            else if (parts.Length == 3 && parts[0] == "cameras" && parts[2] == "gettoken"
                && device["cameras"].Any(c => (string)c["id"] == parts[1]))
            {
                SendJson(context, new JObject
                {
                    { "content", new JObject { { "token", Guid.NewGuid().ToString("N") }, { "expires", device["tokenSeconds"] } } }
                });
            }
            else
            {
                Send(context, 404, "text/plain", "not found");
            }
        }

        private static void SendJson(HttpListenerContext context, JObject body)
        {
            Send(context, 200, "application/json", body.ToString());
        }

        private static void Send(HttpListenerContext context, int status, string contentType, string body,
            string header = null, string value = null)
        {
            byte[] bytes = contentType.StartsWith("image/") ? Encoding.GetEncoding(28591).GetBytes(body) : Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            if (header != null)
                context.Response.AddHeader(header, value);
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
