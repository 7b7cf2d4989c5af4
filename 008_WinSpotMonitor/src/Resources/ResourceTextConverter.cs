using System;
using System.Globalization;
using System.Windows.Data;

namespace WinSpotMonitor.Resources
{
    /// <summary>
    /// Shows the text of a resource key (a status or error key); a key without text is shown as
    /// it is.
    /// </summary>
    public class ResourceTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = value as string;
            return string.IsNullOrEmpty(key) ? key : SwsmResources.Instance.GetResource(key, key);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
