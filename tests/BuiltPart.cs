using System;
using System.IO;

namespace SpotMonitor.Tests
{
    /// <summary>
    /// Where the repository lies and where a part's build output is, in the test's own configuration.
    /// </summary>
    internal static class BuiltPart
    {
        public static readonly string Root = FindRoot();

        public static string Folder(string part)
        {
            string testBin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            return Path.Combine(Root, part, testBin.Substring(Path.Combine(Root, "tests").Length + 1));
        }

        private static string FindRoot()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "SpotMonitor.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            return root;
        }
    }
}
