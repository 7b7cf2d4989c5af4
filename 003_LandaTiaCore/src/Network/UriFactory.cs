using System;
using System.Text;
using System.Text.RegularExpressions;

namespace LandaTia.Core.Network
{
    /// <summary>
    /// Builds HTTP or HTTPS URIs from host, port and path parts.
    /// </summary>
    public class UriFactory
    {
        private const string Http = "http://";
        private const string Https = "https://";

        public static Uri Create(string hostName, string urlPostFix)
        {
            // Port 0 means the URI gets no port.
            return Create(hostName, 0, urlPostFix);
        }

        public static Uri Create(string hostName, int port, string urlPostFix)
        {
            return Create(hostName, port, urlPostFix, false);
        }

        /// <summary>
        ///     Create a Uri with the host name, port and postfix url
        /// </summary>
        /// <param name="hostName">Name of host</param>
        /// <param name="port">port of host</param>
        /// <param name="urlPostFix">postfix</param>
        /// <param name="isSecure">Indicates whether Url is Https</param>
        /// <returns>Create a Uri with the host and url</returns>
        public static Uri Create(string hostName, int port, string urlPostFix, bool isSecure)
        {
            // Empty host names are rejected too, not only null ones.
            if (string.IsNullOrEmpty(hostName))
            {
                throw new ArgumentException("Host name cannot be null.");
            }

            // A whitespace-only postfix is not rewritten; it is appended and then removed by the
            // final Trim.
            if (!string.IsNullOrWhiteSpace(urlPostFix))
            {
                urlPostFix = CheckQueryString(urlPostFix);
            }

            string urlPreFix;
            if (isSecure)
            {
                //Check if Https is already mentioned in the hostName . This is to avoid double Https
                urlPreFix = hostName.StartsWith(Https, StringComparison.OrdinalIgnoreCase) ? "" : Https;
            }
            else
            {
                //Check if Http is already mentioned in the hostName . This is to avoid double Http
                urlPreFix = hostName.StartsWith(Http, StringComparison.OrdinalIgnoreCase) || hostName.StartsWith(Https, StringComparison.OrdinalIgnoreCase) ? "" : Http;
            }

            string portString = port != 0 ? string.Format(":{0}", port) : "";

            // Trim affects only the ends of the assembled string. An invalid result throws
            // UriFormatException.
            return new Uri((urlPreFix + hostName + portString + urlPostFix).Trim());
        }

        /// <summary>
        ///     Based on the Uri standard, Query string starts with a '/' eg: servername:8080/?ping. This check corrects the query
        ///     string.
        ///     Also it add & for the additional ? in query string, because of uri standard whenever ? is present, the following
        ///     part is considered as properties. Eg: servername:8080/echo?ping?name
        /// </summary>
        /// <param name="queryString">string for query string</param>
        /// <returns>Valid Query string</returns>
        private static string CheckQueryString(string queryString)
        {
            // "echo?ping?name" becomes "/echo?ping&name", and "?ping" becomes "/?ping".
            var preFixOfQueryString = new StringBuilder();
            if (!queryString.StartsWith("/"))
            {
                preFixOfQueryString.Append("/");
            }

            // The first '?' stays as the query separator; every later '?' becomes '&'.
            var queryPartRegex = new Regex(@"\?");
            MatchCollection matchCollection = queryPartRegex.Matches(queryString);
            if (matchCollection.Count > 1)
            {
                preFixOfQueryString.Append(queryString.Substring(0, matchCollection[0].Index + 1));
                preFixOfQueryString.Append(queryPartRegex.Replace(queryString.Substring(matchCollection[0].Index + 1),
                    "&"));
            }
            else
            {
                preFixOfQueryString.Append(queryString);
            }

            return preFixOfQueryString.ToString();
        }
    }
}
