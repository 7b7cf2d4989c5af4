/*
 * Code-behind for an about window that opens a clicked hyperlink in the system's default handler
 * when its address is absolute, logs an error otherwise, and closes the window from a button.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using log4net;


namespace WinSpotMonitor.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : Window
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AboutView));

        public AboutView()
        {
            InitializeComponent();
        }

        private void NavigateToLicenseAgreements(object sender, RequestNavigateEventArgs e)
        {
            if (e.Uri.IsAbsoluteUri)
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            else
            {
                Log.Error("Url for License Agreements is incorrect or missing.");
            }
            // Marks the navigation as handled so the window does not also try to navigate to the
            // link itself.
            e.Handled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
