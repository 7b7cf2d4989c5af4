/*
 * Wraps a string's UTF-8 bytes in a new readable memory stream.
 */
using System.IO;
using System.Text;

namespace LandaTia.Core
{

    public static class StreamUtils
    {
        public static Stream MakeStream(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }
    }
}
