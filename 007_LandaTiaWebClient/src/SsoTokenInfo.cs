/*
 * SSO details from a login reply, set once in the constructor: the device URL string, the token
 * CloudDeviceClient sends as ssotkp, and the reply's cookies.
 */
using System.Net;

namespace LandaTia.WebClient
{
    public class SsoTokenInfo
    {
        public SsoTokenInfo(string hostBase, string token, CookieCollection cookies)
        {
            HostBase = hostBase;
            Token = token;
            Cookies = cookies;
        }

        public string HostBase { get; private set; }
        public string Token { get; private set; }
        public CookieCollection Cookies { get; private set; }
    }
}
