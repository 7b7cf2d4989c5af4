/*
 * Carries a stream token and its lifetime in seconds, mapped to the JSON fields "token" and
 * "expires", with the expiry's default value declared as zero.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace WinSpotMonitor
{
    public class StreamToken
    {
        public StreamToken(string token, int expirySeconds)
        {
            Token = token;
            ExpirySeconds = expirySeconds;
        }

        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("expires")]
        [DefaultValue(0)]
        public int ExpirySeconds { get; set; }
    }
}
