using System;
using System.Windows;

namespace WinSpotMonitor.Resources
{
    /// <summary>
    ///     Provides access to the common resources
    /// </summary>
    internal class SwsmResources : ISwsmResources
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SwsmResources));

        private static ISwsmResources instance;

        /// <summary>
        ///     Returns the singleton instance of the <see cref="ISwsmResources" />.
        /// </summary>
        public static ISwsmResources Instance => instance ?? (instance = new SwsmResources());

        /// <summary>
        ///     Gets a resource from the managed resource dictionaries or default dictionary, otherwise returns
        ///     <paramref name="defaultReturn" />.
        /// </summary>
        /// <returns>The desired resource from the closest resource dictionary, which may include default dictionaries.</returns>
        public string GetResource(string resourceKey, string defaultReturn)
        {
            // Resources that exist but are not strings also yield defaultReturn.
            var c = FindResource(resourceKey);
            return (c as string) ?? defaultReturn;
        }

        private static object FindResource(string resourceKey)
        {
            try
            {
                // Without a running WPF application, or with a null key, this returns null, so
                // callers get their default.
                if (Application.Current != null && resourceKey != null) return Application.Current.TryFindResource(resourceKey);
            }
            catch (Exception ex)
            {
                // Lookup failures are logged and swallowed, so callers still get defaultReturn.
                Log.ErrorFormat("Could not find resource {0} {1}", resourceKey, ex.Message);
                return null;
            }
            return null;
        }
    }
}
