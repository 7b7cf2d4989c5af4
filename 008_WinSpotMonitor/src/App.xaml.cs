/*
 * Starts the single-instance desktop app. Main first sets up log4net from a config file under the
 * common application-data folder. It then sets process-wide HTTP settings (TLS versions, a
 * certificate check and a connection limit) and a crash handler that logs and exits. Only then
 * does it run the WPF application, and only if no other copy holds the single-instance key; later
 * launches are routed to SignalExternalCommandLineArgs on the running copy. OnStartup adds
 * dispatcher and app-domain handlers that also log and exit with code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using WinSpotMonitor.Log;
using System.Windows;
using System.Windows.Threading;
using log4net;
using log4net.Config;
using Microsoft.Shell;
using LandaTia.Core.Exec;

namespace WinSpotMonitor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : ISingleInstanceApp
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(App));
        /// <summary>
        /// Key passed to SingleInstance so that every launch of this program checks against the
        /// same identity.
        /// </summary>
        private const string Unique = "{03C7ACA6-0258-42EB-9F2F-39683AEEB53D}";
        /// <summary>
        /// Looked up in the "Spot Monitor" folder under common application data by
        /// FindLogConfigFile.
        /// </summary>
        private const string LogConfigFileName = "log.config";

        /// <summary>
        /// Handles monitoring the log4net configuration file for changes while the application is running.
        /// </summary>
        private static LogConfigMonitor logConfigMonitor;

        [STAThread]
        public static void Main()
        {
            InitializeLogging();
            Log.Info("initialized logging");

            // Takes effect for every ServicePoint connection created after this line, so it runs
            // before any web request is made.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Process-wide: every HttpWebRequest in the app is checked by VerifyAllCertificates
            // instead of the default check.
            ServicePointManager.ServerCertificateValidationCallback =
                new RemoteCertificateValidationCallback(VerifyAllCertificates);

            //Keeps multiple calls from timing out
            ServicePointManager.DefaultConnectionLimit = 512;

            // Handles any exception not caught in this thread
            AppDomain.CurrentDomain.UnhandledException += delegate (object sender, UnhandledExceptionEventArgs args)
            {
                // Registered before the App exists, so failures during window construction are
                // logged too.
                var exception = (Exception)args.ExceptionObject;
                Log.Error("An unhandled exception has occurred.", exception);
                Environment.Exit(1);
            };

            // Are there previous instances of the spot monitor running?
            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                // Run blocks until the application shuts down, so Cleanup runs only after the last
                // window closes.
                var application = new App();
                application.InitializeComponent();
                application.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Handles any exception not caught by dispatcher
            Dispatcher.UnhandledException += DispatcherOnUnhandledException;

            AppDomain.CurrentDomain.UnhandledException += AppOnUnhandledException;

            base.OnStartup(e);
        }

        public static IReactor GetReactor()
        {
            // FromCurrentSynchronizationContext throws when the calling thread has no
            // synchronization context, so call this from the UI thread; the reactor then schedules
            // work back onto that thread.
            return new TaskReactor(TaskScheduler.FromCurrentSynchronizationContext());
        }

        #region ISingleInstanceApp Members

        /// <summary>
        /// Runs in the first instance when another launch is attempted. The arguments are ignored,
        /// and the existing main window is restored from minimized, shown and activated.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (MainWindow.WindowState == WindowState.Minimized)
            {
                MainWindow.WindowState = WindowState.Normal;
            }

            MainWindow.Show();
            MainWindow.BringIntoView();
            MainWindow.Activate();
            return true;
        }

        #endregion

        private static void InitializeLogging()
        {
            // Locate the ENV log config file so that we can setup log4net
            FileInfo logConfig = FindLogConfigFile();

            // Use the log config file to setup log4net
            if (logConfig != null)
            {
                // FindLogConfigFile always returns an object, so the monitor is created with the
                // full path whether or not the file exists. The static field keeps the monitor
                // referenced for the life of the process.
                logConfigMonitor = new LogConfigMonitor(logConfig.FullName);
            }
        }

        private static void AppOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = (Exception)e.ExceptionObject;
            Log.Error("An unhandled exception has occurred.", exception);
            Environment.Exit(1);
        }

        private static void DispatcherOnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled is never set, because the process exits here before the dispatcher could
            // continue.
            Log.Error("An unhandled exception has occurred.", e.Exception);
            Environment.Exit(1);
        }

        private static FileInfo FindLogConfigFile()
        {
            string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string appFolder = "Spot Monitor";

            // Typically resolves to a path like ProgramData\Spot Monitor\log.config.
            return new FileInfo(Path.Combine(Path.Combine(commonAppData, appFolder), LogConfigFileName));
        }
        
        private static bool VerifyAllCertificates(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The special path applies only to a self-signed certificate (subject equals issuer)
            // with a one-element chain on an HttpWebRequest; everything else passes only when
            // there are no SSL policy errors at all.
            if (certificate.Subject == certificate.Issuer && chain != null && chain.ChainElements.Count == 1 && sender.GetType() == typeof(HttpWebRequest))
            {
                try
                {
                    //Network was queried to possibly adjust ssl policy error
                    string host = Uri.UnescapeDataString(((HttpWebRequest)sender).RequestUri.DnsSafeHost);
                    var addresses = Dns.GetHostAddresses(host);

                    if (addresses.Length > 0)
                    {
                        var ipAddress = IPAddress.Parse(host);

                        foreach (var address in addresses)
                        {
                            if (address.Equals(ipAddress))
                                return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Error {0}", ex);
                }
                return false;
            }
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
