/*
 * Hyperlink clicks open their absolute URI with Process.Start and are marked handled, so WPF
 * performs no navigation of its own.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace NorsaTo.Views
{
    public partial class CompleteView : UserControl
    {
        public CompleteView()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
