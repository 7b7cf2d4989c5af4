/*
 * Adds an extension method that reports whether a string parses as any JSON token, such as an
 * object, array or value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WinSpotMonitor.Extensions
{
    public static class ValidateJsonExtension
    {
        public static bool ValidJson(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;

            // Null or empty input returns false before parsing. Only JsonReaderException is
            // caught, so any other exception from parsing reaches the caller.
            try
            {
                JToken.Parse(s);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }
    }
}
