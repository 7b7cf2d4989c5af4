using System;
using System.Text;

namespace LandaTia.Core
{

    /// <summary>
    /// Joins URI segments with single slashes.
    /// </summary>
    public static class UriUtils
    {
        /// <summary>
        ///     Joins the parts of URI with the '/' character.
        /// </summary>
        /// <param name="list">List of URIs to be joined.</param>
        /// <returns>Joined URI</returns>
        public static string JoinUri(params string[] list)
        {
            var sb = new StringBuilder();
            foreach (string item in list)
            {
                int startIndex = 0;
                // A null item throws here.
                int length = item.Length;

                // Only one leading slash is removed, so "a" and "//x" give "a//x".
                if (item.StartsWith("/"))
                {
                    startIndex++;
                    length--;
                }

                // No slash is added before the first non-empty part, or after a part that already
                // ends in one. ("a/", "/b", "c") gives "a/b/c".
                if (sb.Length > 0 && (sb[sb.Length - 1] != '/'))
                {
                    sb.Append('/');
                }

                sb.Append(item, startIndex, length);
            }

            return sb.ToString();
        }

        /// <summary>
        ///     Joins the parts of URI with the '/' character.
        /// </summary>
        /// <param name="baseUrl">Base URL</param>
        /// <param name="relativeUrl">Relative URL</param>
        /// <returns>Joined URI</returns>
        public static Uri JoinUri(Uri baseUrl, string relativeUrl)
        {
            return new Uri(JoinUri(baseUrl.ToString(), relativeUrl));
        }
    }
}
