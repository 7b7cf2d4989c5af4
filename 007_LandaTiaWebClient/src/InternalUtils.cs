/*
 * Parses the device login reply into DeviceLoginInfo, turns a host[:port] string into a device
 * URL, and reads the HTTP status out of a WebException for RequestException.
 */
using System;
using System.IO;
using System.Net;

namespace LandaTia.WebClient
{
    public static class InternalUtils
    {
        public static DeviceLoginInfo ParseLoginResponse(Stream response, bool useHttpsByDefault)
        {
            var result = new DeviceLoginInfo();

            var cookies = new CookieCollection();
            string localHostName = null;
            string protocol = "http";
            string ssoToken = null;


            using (var reader = new StreamReader(response))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (localHostName == null)
                        localHostName = line; //first line is the host name
                    else
                    {
                        // Split is on the first '=' only, so a value may hold '=' itself.
                        var split = line.Split(new[] { '=' }, 2);
                        if (split.Length > 1)
                        {
                            switch (split[0])
                            {
                                case "$PROTOCOL":
                                    var proto = split[1].ToLower();
                                    // Matched case-insensitively but stored as sent, since
                                    // MakeDeviceUrl lower-cases it; any other value keeps the http
                                    // default.
                                    if (proto == "http" || proto == "https")
                                        protocol = split[1];
                                    break;
                                case "$SSOTKP":
                                    ssoToken = split[1];
                                    break;

                                default:
                                    if (!split[0].StartsWith("$"))
                                    {
                                        if (split[0] == "RELAY_SESSION" && split[1] == "local")
                                            result.ManualNat = true;
                                        cookies.Add(new Cookie(split[0], split[1]));
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            if (localHostName == null)
                return null;

            // The base URL may fall back to http when no port is given; the SSO URL keeps the
            // reply's protocol.
            result.BaseUrl = MakeDeviceUrl(protocol, localHostName, !useHttpsByDefault);
            var ssoUri = MakeDeviceUrl(protocol, localHostName, false);
            result.SsoTokenInfo = new SsoTokenInfo(ssoUri.ToString(), ssoToken, cookies);
            return result;
        }

        /// <summary>
        /// Null when the exception carries no HTTP response, as for a connection failure.
        /// </summary>
        public static HttpStatusCode? GetExceptionStatus(WebException e)
        {
            var response = e.Response as HttpWebResponse;
            return response != null ? response.StatusCode : (HttpStatusCode?)null;
        }

        /// <summary>
        /// dev:8443 yields port 8443 and keeps the protocol even when tryHttp is set; dev alone
        /// with tryHttp becomes http on the default port. A non-numeric port makes int.Parse throw
        /// FormatException.
        /// </summary>
        private static Uri MakeDeviceUrl(string protocol, string hostName, bool tryHttp)
        {
            var colonIndex = hostName.IndexOf(':');
            var port = 0;
            if (colonIndex >= 0)
            {
                port = int.Parse(hostName.Substring(colonIndex + 1));
                hostName = hostName.Substring(0, colonIndex);
            }
            else if (tryHttp)
                protocol = "http";

            var builder = new UriBuilder() { Scheme = protocol.ToLower(), Host = hostName };
            if (port != 0)
                builder.Port = port;
            return builder.Uri;
        }
    }
}
