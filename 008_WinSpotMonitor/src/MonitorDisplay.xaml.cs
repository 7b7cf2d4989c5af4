using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WinSpotMonitor
{
    /// <summary>
    /// Interaction logic for MonitorDisplay.xaml
    /// </summary>
    public partial class MonitorDisplay : Window
    {        
        /// <summary>
        /// Shows the given name and closes itself after five seconds; each instance owns its own
        /// timer.
        /// </summary>
        public MonitorDisplay(string name)
        {
            InitializeComponent();
            this.lblName.Content = name;
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0,0,5);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Runs on the UI thread because DispatcherTimer raises Tick through the window's
        /// dispatcher.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first: the dispatcher holds a running timer, and with it this window.
            ((DispatcherTimer)sender).Stop();
            this.Close();
        }
    }
}
