/*
 * Login reply parsed by InternalUtils: base URL, SSO details, and ManualNat set when
 * RELAY_SESSION=local.
 */
using System;

namespace LandaTia.WebClient
{
    public class DeviceLoginInfo
    {
        public bool ManualNat { get; set; }
        public Uri BaseUrl { get; set; }
        public SsoTokenInfo SsoTokenInfo { get; set; }
    }
}
