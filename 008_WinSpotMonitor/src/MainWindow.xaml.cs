/*
 * Runs the settings window of a video monitoring app and builds the pipeline that feeds its
 * display windows. The constructor sets up the tray icon, borderless chrome and display tabs, then
 * starts LoadConfiguration, which reads the saved XML config into the controls, signs in for cloud
 * mode and can fetch cameras. Cameras, companies and devices are fetched through apiData and
 * handed to the DisplaySettings tabs. StartDisplays closes the open DisplayControl windows and,
 * when connectionDirty is set, tears the shared pipeline down with Cleanup and rebuilds it.
 * userAuthenticator and clientFactory are created in LoadConfiguration, so handlers that sign in
 * or fetch cameras depend on it having run first.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Shell;
using ContextMenu = System.Windows.Forms.ContextMenu;
using Cursors = System.Windows.Input.Cursors;
using MenuItem = System.Windows.Controls.MenuItem;
using RadioButton = System.Windows.Controls.RadioButton;
using TabItem = System.Windows.Controls.TabItem;
using MessageBox = System.Windows.MessageBox;
using Size = System.Windows.Size;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;
using WinSpotMonitor.Retrievers;
using WinSpotMonitor.Retrievers.Interfaces;
using WinSpotMonitor.Views;
using WinSpotMonitor.ViewModels.Interfaces;
using LandaTia.WebClient;
using Microsoft.Win32;
using log4net;
using System.Drawing;
using System.Timers;
using LandaTia.Core.Network;
using LandaTia.Core.Exec;
using WinSpotMonitor.Network;
using WinSpotMonitor.ViewModels;
using Constants = WinSpotMonitor.Constants;
using WinSpotMonitor.Model;
using LandaTia.Video;
using LandaTia.Video.Oscar;
using LandaTia.Video.Interfaces;

namespace WinSpotMonitor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        //
        // LOGGING
        //

        private static readonly ILog Log = LogManager.GetLogger(typeof(App));

        //
        // Initialize classes
        //

        private readonly Constants constants = new Constants();
        /// <summary>
        /// Holds the companies, devices and cameras returned by its Get calls; later steps read the
        /// lists filled by the latest call.
        /// </summary>
        private readonly ApiControls apiData = new ApiControls();
        /// <summary>
        /// Number of display tabs built in the constructor; LoadConfiguration pads
        /// configData.Displays up to this count.
        /// </summary>
        private const int DisplayCount = 2;
        /// <summary>
        /// Each tab's Content is a DisplaySettings, and tab index i pairs with
        /// configData.Displays[i].
        /// </summary>
        private readonly List<TabItem> displayTabs = new List<TabItem>();

        /// <summary>
        /// Machine-wide folder for the config file and the empty runwd marker file; the constructor
        /// creates it if it is missing.
        /// </summary>
        readonly string configPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Spot Monitor";
        /// <summary>
        /// Read by LoadConfiguration and written by btnSave_Click inside configPath.
        /// </summary>
        private const string ConfigFile = "Spot Monitor.xml";
        /// <summary>
        /// Relative path, so it resolves against the current working directory both in the
        /// constructor's existence check and in HelpItem_Click.
        /// </summary>
        private const string HelpFile = "help.pdf";
        /// <summary>
        /// The constructor reads ApplicationCloudIdentifier and Version from this default instance
        /// before LoadConfiguration replaces it with the saved one.
        /// </summary>
        Config configData = new Config();


        /// <summary>
        /// Built once in the constructor; its SessionId and the headers are passed to every cloud
        /// and device client factory.
        /// </summary>
        private LandaTia.WebClient.SessionHeaders sessionHeaders;
        /// <summary>
        /// Created in LoadConfiguration with the configured cloud URL; every Authenticate call in
        /// this window goes through it.
        /// </summary>
        private ViewModels.UserAuthenticator userAuthenticator;

        /// <summary>
        /// Bound to gridConnectionType; SetStatus drives the main status label and SetDeviceStatus
        /// the device label, each with a key string and a state.
        /// </summary>
        private readonly ConnectionStatusModel connectionStatus = new ConnectionStatusModel("", ConnectionStatusState.LabelHidden);

        /// <summary>
        /// A new source is made before each Authenticate call, and its token goes to that call.
        /// </summary>
        private System.Threading.CancellationTokenSource cancelSource = null;
        /// <summary>
        /// First built in LoadConfiguration and rebuilt in StartDisplays and in the cloud branch of
        /// GetCameraList, so it always carries the AuthSession current at that moment.
        /// </summary>
        private IDeviceClientFactory clientFactory;
        private readonly NotifyIcon notifyIcon;
        private readonly System.Drawing.Icon systemTrayIcon;
        /// <summary>
        /// Open display windows keyed by display index; StartDisplays closes and clears them all
        /// before adding new ones.
        /// </summary>
        private readonly Dictionary<int, DisplayControl> displayControls;

        /// <summary>
        /// Set by GetCameraList; the constructor's load callback treats a non-null value as proof
        /// that a recorder was reached.
        /// </summary>
        private IWebServiceClient deviceClient;

        /// <summary>
        /// When true, the next StartDisplays signs in again and rebuilds the whole video pipeline;
        /// it starts true so the first call builds it.
        /// </summary>
        private bool connectionDirty = true;
        /// <summary>
        /// Window_Closing checks this to choose between a real shutdown and hiding to the tray.
        /// </summary>
        private bool userExiting;
        /// <summary>
        /// The user's choice for tray icon visibility, restored after ChangeWindowState shows its
        /// balloon.
        /// </summary>
        private bool showNotifyIcon = true;
        /// <summary>
        /// False while LoadConfiguration runs, so selection-changed handlers ignore the values it
        /// sets and GetCameraList keeps saved pane assignments.
        /// </summary>
        private bool loadConfigComplete = false;

        /// <summary>
        /// Captured during construction on the UI thread, so the factories given it schedule work
        /// on the UI context.
        /// </summary>
        private readonly TaskScheduler taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

        private LandaTia.Core.RealTimeProvider timeProvider = null;
        /// <summary>
        /// GetCameraList resets this to false at its start.
        /// </summary>
        public bool AdvancedFormat = false;

        /// <summary>
        /// Taken from App.GetReactor; its TimeProvider feeds DeviceClientFactory and it is shared
        /// with the client manager, info manager and display controls.
        /// </summary>
        private readonly IReactor reactor;
        /// <summary>
        /// oscarContextContainer, cloudSession, cloudClientManager and dvrInfoManager are released
        /// and nulled by Cleanup; clientManager and videoDisplayFactory are replaced only when
        /// StartDisplays rebuilds.
        /// </summary>
        private OscarContextContainer oscarContextContainer;
        private IDvrClientManager clientManager;
        private LandaTia.Video.Interfaces.ICloudSession cloudSession;
        private DvrInfoManager dvrInfoManager;
        private ICloudClientManager cloudClientManager;
        private IMultiVideoDisplayFactory videoDisplayFactory;
        /// <summary>
        /// Set by GetCameraList when the camera source differs from the saved config; with
        /// loadConfigComplete true it clears the saved pane assignments.
        /// </summary>
        private bool newRecorder;


        public MainWindow()
        {
            
            // Named XAML controls are used below, so this call must come first.
            InitializeComponent();

            // Both single and double clicks go to one handler, which ignores right clicks.
            notifyIcon = new NotifyIcon();
            notifyIcon.Click += notifyIcon_Click;
            notifyIcon.DoubleClick += notifyIcon_Click;

            // The tray icon is read from an embedded application resource.
            var iconSource = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Graphics/spot-monitor-icon.ico")).Stream;
            systemTrayIcon = new System.Drawing.Icon(iconSource);
            notifyIcon.Icon = systemTrayIcon;

            // Tray menu: Open restores the window, Exit runs the full shutdown.
            notifyIcon.ContextMenu = new ContextMenu();
            notifyIcon.ContextMenu.MenuItems.Add("Open", notifyContextMenuOpen_Click);
            notifyIcon.ContextMenu.MenuItems.Add("Exit", notifyContextMenuExit_Click);
            notifyIcon.Text = "Spot Monitor";

            // Setup watchdog that monitors SpotMonitor.exe process
            // Start this application if it stops responding
            WatchdogServer.StartWatchdog(8896, this);

            timeProvider = new LandaTia.Core.RealTimeProvider();

            // The connection status panel binds to connectionStatus for its text and state.
            gridConnectionType.DataContext = connectionStatus;

            displayControls = new Dictionary<int, DisplayControl>();

            //
            // Setup Combobox bindings (must be done programmatically)
            //

            cmbDailyRestartTime.ItemsSource = constants.DaytimeOptions;
            // DaytimeOptions items show Name and hold Value, which btnSave_Click casts to int for
            // DailyRestartTime.
            cmbDailyRestartTime.DisplayMemberPath = "Name";
            cmbDailyRestartTime.SelectedValuePath = "Value";

            // No member paths are set here, so each item is its own value; btnSave_Click casts
            // SelectedValue straight to int.
            cmbGpuStreamCount.ItemsSource = constants.GpuStreamCountOptions;

            // Both protocol boxes share one option list whose Value is 0 or 1, matching
            // Convert.ToInt32 of the saved IsHttps flag.
            cmbProtocol.ItemsSource = constants.ProtocolOptions;
            cmbLocalProtocol.ItemsSource = constants.ProtocolOptions;
            cmbProtocol.DisplayMemberPath = "Name";
            cmbProtocol.SelectedValuePath = "Value";
            cmbLocalProtocol.DisplayMemberPath = "Name";
            cmbLocalProtocol.SelectedValuePath = "Value";

            // Start Borderless Window Support
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (sender, e) => Close(),
                    (sender, e) => e.CanExecute = true));

            // CaptionHeight 0 removes the system drag area, so MainWindowHeader_MouseDown moves
            // the window; a glass thickness of -1 covers the whole window.
            WindowChrome wc = new WindowChrome
            {
                ResizeBorderThickness = new Thickness(2, 2, 4, 4),
                GlassFrameThickness = new Thickness(-1),
                CaptionHeight = 0,
                CornerRadius = new CornerRadius(0),
                UseAeroCaptionButtons = false
            };
            WindowChrome.SetWindowChrome(this, wc);
            // End Borderless Window Support

            Logging.AddWinDbgWriter();
            // Debug level is set unconditionally before any config is read.
            Logging.SetLogLevel(LogLevel.Debug);

            // Built from the default Config, so these headers do not reflect values loaded later.
            sessionHeaders = new SessionHeaders(configData.ApplicationCloudIdentifier, configData.Version);


            // Must be set before LoadConfiguration, which reads reactor.TimeProvider.
            reactor = App.GetReactor();

            // Check if configuration directory exists and create if it doesn't
            try
            {
                // Without this folder neither the config file nor runwd can be written.
                if (!Directory.Exists(configPath))
                {
                    Directory.CreateDirectory(configPath);
                }
            }
            catch (Exception)
            {
                // The message asks the user to rerun with administrator rights, since creating a
                // folder under common application data can need them.
                MessageBox.Show("Unable to create configuration directory.\r\rPlease run Spot Monitor as Administrator to create the configuration directory.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Setting userExiting first makes Window_Closing run the shutdown branch instead
                // of cancelling the close and hiding to the tray.
                userExiting = true;
                Close(); // kill application gracefully
                // Returning skips tab creation and LoadConfiguration, so nothing else is set up
                // once the window closes.
                return;
            }

            // Check if watchdog config file exists and create if it doesn't
            if (!File.Exists(configPath + @"\runwd"))
            {
                try
                {
                    // Written as an empty file; UserClosing and Window_Closing delete it when the
                    // user exits.
                    File.WriteAllText(configPath + @"\runwd", "");
                }
                catch (Exception ex)
                {
                    // A failed write is only logged and startup continues.
                    Log.Error("Unable to write runwd file. Error: " + ex.Message);
                }
            }

            // Runs for 1 and 2, giving tabs headed "Display 1" and "Display 2", each with its own
            // DisplaySettings.
            for (int i = 1; i <= DisplayCount; i++)
            {
                var newDisplayTab = new TabItem();
                newDisplayTab.Header = "Display " + i;
                newDisplayTab.Content = new DisplaySettings();
                tabControl.Items.Add(newDisplayTab);

                displayTabs.Add(newDisplayTab);
            }

            // Company and device items show Name and use ID as SelectedValue, which later becomes
            // the saved CompanyId and DeviceId.
            cmbCompany.DisplayMemberPath = "Name";
            cmbCompany.SelectedValuePath = "ID";
            cmbDevice.DisplayMemberPath = "Name";
            cmbDevice.SelectedValuePath = "ID";

            // The Help menu item is hidden when help.pdf is not in the working directory.
            if(!File.Exists(HelpFile))
            {
                HelpItem.Visibility = Visibility.Collapsed;
            }

            notifyIcon.Visible = showNotifyIcon;

            // A constructor cannot await, so this continuation runs once LoadConfiguration's task
            // completes.
            LoadConfiguration().GetAwaiter().OnCompleted(() =>
            {
                // Displays start only if at least one display is enabled and GetCameraList created
                // a device client; the window then hides to the tray.
                if (configData.Displays.Count(w => w.Enabled == true) > 0 && deviceClient != null)
                {
                    ChangeWindowState(true);
                    StartDisplays();
                }
            });
        }

        /// <summary>
        /// Tray Exit: userExiting makes the following Close go through Window_Closing's shutdown
        /// branch, which repeats the close and Cleanup steps and also deletes runwd.
        /// </summary>
        private void notifyContextMenuExit_Click(object sender, EventArgs e)
        {
            userExiting = true;
            foreach (var display in displayControls.Values)
                display.CloseDisplay();
            Cleanup();
            this.Close();
        }

        private void notifyContextMenuOpen_Click(object sender, EventArgs e)
        {
            // Restores the window from the tray.
            ChangeWindowState(false);
        }

        private void notifyIcon_Click(object sender, EventArgs e)
        {
            // Filter Mouse Events Only for LeftClick preventing Context Menu opening.
            if ((e as System.Windows.Forms.MouseEventArgs).Button != MouseButtons.Right)
            {
                ChangeWindowState(false);
            }
        }

        /// <summary>
        /// Called from outside this window; it stores the choice so ChangeWindowState can restore
        /// it later.
        /// </summary>
        public void UseNotifyIcon(bool show)
        {
            showNotifyIcon = show;
            if (notifyIcon != null)
            {
                notifyIcon.Visible = showNotifyIcon;
            }
        }

        /// <summary>
        /// Public shutdown path: display closing is wrapped so that a failure there still lets
        /// Cleanup and the runwd deletion run.
        /// </summary>
        public void UserClosing()
        {
            userExiting = true;
            notifyIcon.Visible = false;
            try
            {
                foreach (var dispControl in displayControls.Values)
                    dispControl.CloseDisplay();
            }
            catch(Exception ex)
            {
                Log.Error("An error occured closing displays during shutdown sequence: " + ex.Message);
            }
            Cleanup();

            try
            {
                File.Delete(configPath + @"\runwd");
            }
            catch (Exception ex)
            {
                Log.Error("Unable to delete runwd file. Error: " + ex.Message);
            }

            // userExiting is already true, so Window_Closing runs its shutdown branch again rather
            // than hiding the window.
            Close();
        }

        // Toggle display window
        public void ChangeWindowState(bool minimize)
        {
            // true hides to the tray, false shows the window in its normal state.
            if (minimize)
            {
                Hide();

                notifyIcon.Visible = true;
                notifyIcon.Icon = systemTrayIcon;
                notifyIcon.ShowBalloonTip(10000, "Spot monitor", "Minimized to system tray.", ToolTipIcon.None);
                notifyIcon.Visible = showNotifyIcon;
            }
            else
            {
                // Show alone would leave a minimized window minimized, so the state is reset to
                // Normal as well.
                Show();
                WindowState = WindowState.Normal;
            }
        }

        // Check for existing config file then load
        private async Task LoadConfiguration()
        {
            // Stays true only when a config file exists and loads to a non-null Config; only then
            // are cameras fetched automatically.
            bool connectOnStartup = true;

            // Set false first so combo changes made below do not trigger their selection handlers.
            loadConfigComplete = false;

            if (File.Exists(configPath + @"\" + ConfigFile))
            {
                // A null result falls back to defaults and turns off the automatic camera fetch.
                configData = (Config)configData.Load(configPath, ConfigFile);
                if (configData == null)
                {
                    configData = new Config();
                    connectOnStartup = false;
                }
            }
            else
            {
                // No config file found, nothing to do
                connectOnStartup = false;
            }

            // Rebuilt on every load, so btnCancel_Click also gets a new authenticator and factory
            // bound to the saved cloud URL.
            userAuthenticator = new ViewModels.UserAuthenticator(sessionHeaders, new Uri(configData.CloudUrl));
            clientFactory = new DeviceClientFactory(taskScheduler, reactor.TimeProvider, userAuthenticator.AuthSession, sessionHeaders);

            txtUsername.Text = configData.Username;
            txtPassword.Password = configData.Password;
            txtIPAddress.Text = configData.IpAddress;
            txtLocalPort.Text = configData.Port.ToString();
            // The single saved Port fills both the local and the network port boxes.
            txtPort.Text = configData.Port.ToString();
            chkOSDCameraName.IsChecked = configData.OSDCameraName;
            chkOnStartup.IsChecked = configData.OnStartup;
            // The autorun registry value is brought in line with the saved flag on every load.
            AutoRunRegistry(configData.OnStartup);
            chkDailyRestart.IsChecked = configData.DailyRestart;
            // First throws if no option has a Value equal to the saved DailyRestartTime.
            cmbDailyRestartTime.SelectedItem = constants.DaytimeOptions.First(f => f.Value == configData.DailyRestartTime);

            chkGpuDecoding.IsChecked = configData.GPUDecoding;
            cmbGpuStreamCount.SelectedItem = configData.GPUDecodingCount;

            // IsHttps becomes 1 or 0 to match the option values; btnSave_Click turns it back with
            // Convert.ToBoolean, so true goes to 1 and back to true.
            cmbLocalProtocol.SelectedValue = Convert.ToInt32(configData.IsHttps);
            cmbProtocol.SelectedValue = Convert.ToInt32(configData.IsHttps);

            // LocalNetwork and Cloud tick their own radio buttons; any other type ticks the local
            // DVR one.
            if (configData.ConnectionType == ConnectType.LocalNetwork)
            {
                chkLocalNetwork.IsChecked = true;
            }
            else if (configData.ConnectionType == ConnectType.Cloud)
            {
                chkCloud.IsChecked = true;

                // Cloud sign-in at load runs only when a username and a cloud URL are both saved.
                if (!string.IsNullOrEmpty(txtUsername.Text) && !string.IsNullOrEmpty(configData.CloudUrl))
                {
                    try
                    {
                        cmbCompany.Items.Clear();

                        if (cloudClientManager == null)
                        {
                            // Created lazily because Cleanup sets it to null.
                            cloudClientManager = new CloudClientManager(new CloudClientFactory(new Uri(configData.CloudUrl), sessionHeaders));
                        }

                        cancelSource = new System.Threading.CancellationTokenSource();

                        try
                        {
                            // Uses the saved credentials, not the text boxes; although they match
                            // right after the fields are filled above.
                            var result = await userAuthenticator.Authenticate(configData.Username, configData.Password,
                                                                              cancelSource.Token);
                            if (result == LoginResult.MfaCodeRequired)
                            {
                                connectionStatus.SetStatus("UsernameMfaInvalid", ConnectionStatusState.Error);
                                // These early returns end LoadConfiguration here, so the restart
                                // schedule, camera fetch and display tab setup below are not
                                // reached and loadConfigComplete stays false.
                                return;
                            }

                            if (result != LoginResult.Success)
                            {
                                connectionStatus.SetStatus("LoginFailed", ConnectionStatusState.Error);
                                return;
                            }
                        }
                        catch (TaskCanceledException)
                        {
                            return;
                        }

                        cloudClientManager.AuthSession = userAuthenticator.AuthSession;
                        // The companies call must come after the session is assigned, since the
                        // root client is built from the manager.
                        await apiData.GetCompanies(cloudClientManager.GetRootCloudClient());

                        if (apiData.Companies.Companies.Count > 0)
                        {
                            apiData.Companies.Companies.ForEach(company => { cmbCompany.Items.Add(company); });
                            // The selection handler ignores this change because loading is not
                            // complete, so devices are fetched explicitly below.
                            cmbCompany.SelectedValue = configData.CompanyId;
                        }

                        connectionStatus.SetStatus("SuccesfullyConnected", ConnectionStatusState.Success);
                    }
                    catch
                    {
                        // Any exception in company loading reports a failed login; the device step
                        // below still runs if companies were added.
                        connectionStatus.SetStatus("LoginFailed", ConnectionStatusState.Error);
                    }

                    // If the saved CompanyId matches no item, SelectedValue is null and ToString
                    // throws, which the catch reports as CompanyDevicesFailed.
                    if (cmbCompany.HasItems)
                    {
                        try
                        {
                            cmbDevice.Items.Clear();
                            await
                                apiData.GetDevices(cloudClientManager.GetCloudClient(cmbCompany.SelectedValue.ToString()));

                            if (apiData.Devices.Devices.Count() > 0)
                            {
                                apiData.Devices.Devices.ForEach(device => { cmbDevice.Items.Add(device); });
                                cmbDevice.SelectedValue = configData.DeviceId;
                            }
                        }
                        catch
                        {
                            connectionStatus.SetDeviceStatus("CompanyDevicesFailed", ConnectionStatusState.Error);
                        }
                    }
                }
            }
            else
            {
                chkLocalDVR.IsChecked = true;
            }

            // The daily restart is rescheduled from saved values on every load.
            WatchdogServer.SetNextDailyRestartTime(configData.DailyRestart, configData.DailyRestartFrequency, configData.DailyRestartTime);

            if (connectOnStartup)
            {
                // Runs after the controls are filled because GetCameraList reads the text boxes,
                // radio buttons and combo boxes, not configData.
                await GetCameraList();
            }

            // Pads Displays up to the tab count; with one saved display, index 1 gets a new empty
            // Display and no pane.
            for (int i = 0; i < displayTabs.Count; i++)
            {
                // Load display tabs and panes
                if (i > configData.Displays.Count() - 1)
                {
                    configData.Displays.Add(new Display());

                    // Setup first pane by default
                    if (i == 0)
                        configData.Displays[i].Panes.Add(new Pane());
                }

                DisplaySettings ds = (DisplaySettings)displayTabs[i].Content;
                Display d = configData.Displays[i];
                // Each tab is bound to the Display object at the same index.
                ds.SetDisplaySettings(ref d);
            }
            // From here on, selection handlers react to user changes and GetCameraList may clear
            // panes.
            loadConfigComplete = true;
        }

        // Clear out configuration data of any devices/panes already set from prior connection
        private void chkLocalDVR_Checked(object sender, RoutedEventArgs e)
        {
            // The null check stops the body running if the event fires before pnlLocalNetwork
            // exists.
            if (pnlLocalNetwork != null)
            {
                connectionStatus.SetStatus("", ConnectionStatusState.LabelHidden);
                lblUsername.Content = FindResource("Username");
                pnlLocalDVR.Visibility = Visibility.Visible;
                pnlLocalNetwork.Visibility = Visibility.Hidden;
                pnlCloud.Visibility = Visibility.Hidden;
                // Only a switch to the local DVR clears pane assignments; the other two radio
                // handlers leave panes alone.
                configData.ClearPanes();
            }
        }

        private void chkLocalNetwork_Checked(object sender, RoutedEventArgs e)
        {
            connectionStatus.SetStatus("", ConnectionStatusState.LabelHidden);
            // Local modes label the field Username, while cloud mode relabels it EmailAddress.
            lblUsername.Content = FindResource("Username");
            pnlLocalDVR.Visibility = Visibility.Hidden;
            pnlLocalNetwork.Visibility = Visibility.Visible;
            pnlCloud.Visibility = Visibility.Hidden;
        }

        private void chkCloud_Checked(object sender, RoutedEventArgs e)
        {
            connectionStatus.SetStatus("", ConnectionStatusState.LabelHidden);
            lblUsername.Content = FindResource("EmailAddress");
            pnlLocalDVR.Visibility = Visibility.Hidden;
            pnlLocalNetwork.Visibility = Visibility.Hidden;
            pnlCloud.Visibility = Visibility.Visible;
        }

        // Authenticates and Checks the connection to the DVR based on settings found on the config panel.
        private async void btnGetCompanies_Click(object sender, RoutedEventArgs e)
        {
            // Set before sign-in so the next StartDisplays rebuilds the pipeline even if this
            // method returns early.
            connectionDirty = true;
            try
            {
                connectionStatus.SetStatus("", ConnectionStatusState.LabelHidden);
                connectionStatus.SetDeviceStatus("", ConnectionStatusState.LabelHidden);

                if (string.IsNullOrEmpty(txtUsername.Text))
                {
                    connectionStatus.SetStatus("EnterEmail", ConnectionStatusState.Error);
                    return;
                }

                cmbCompany.Items.Clear();

                if (cloudClientManager == null)
                {
                    cloudClientManager = new CloudClientManager(new CloudClientFactory(new Uri(configData.CloudUrl), sessionHeaders));
                }

                cancelSource = new System.Threading.CancellationTokenSource();

                try
                {
                    var result = await userAuthenticator.Authenticate(txtUsername.Text, txtPassword.Password, cancelSource.Token);
                    if (result == LoginResult.MfaCodeRequired)
                    {
                        connectionStatus.SetStatus("UsernameMfaInvalid", ConnectionStatusState.Error);
                        return;
                    }

                    if (result != LoginResult.Success)
                    {
                        connectionStatus.SetStatus("LoginFailed", ConnectionStatusState.Error);
                        return;
                    }
                }
                catch (TaskCanceledException)
                {
                    return;
                }

                cloudClientManager.AuthSession = userAuthenticator.AuthSession;
                // The device clients capture the session they were built with; the next camera
                // list builds them again with this sign-in's session.
                clientManager = null;
                // Needs the AuthSession assigned above.
                await apiData.GetCompanies(cloudClientManager.GetRootCloudClient());

                if (apiData.Companies.Companies.Count > 0)
                {
                    apiData.Companies.Companies.ForEach(company => { cmbCompany.Items.Add(company); });
                    // Selecting the first company fires cmbCompany_SelectionChanged, which loads
                    // devices, and selecting a device then fetches cameras.
                    cmbCompany.SelectedIndex = 0;
                }

                connectionStatus.SetStatus("SuccesfullyConnected", ConnectionStatusState.Success);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Any other failure, including a failed company request, is reported as a failed
                // login.
                connectionStatus.SetStatus("LoginFailed", ConnectionStatusState.Error);
            }
        }

        private async void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Revert config values back to loaded and visible displays
            await LoadConfiguration();

            // Cleared so StartDisplays only reopens the display windows on the existing pipeline
            // instead of signing in again.
            connectionDirty = false;

            StartDisplays();

        }
        
        /// <summary>
        /// Copies the controls into configData, saves it and restarts the displays with the new
        /// settings.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // General
            if (chkLocalDVR.IsChecked == true)
            {
                configData.ConnectionType = ConnectType.Localhost;
                // The port text is digits only because of the preview handlers; Convert.ToInt32
                // still throws on an empty box.
                configData.Port = Convert.ToInt32(txtLocalPort.Text);
                // Option value 1 becomes true (HTTPS) and 0 becomes false.
                configData.IsHttps = Convert.ToBoolean(cmbLocalProtocol.SelectedValue);
            }
            else if (chkLocalNetwork.IsChecked == true)
            {
                configData.ConnectionType = ConnectType.LocalNetwork;
                configData.Port = Convert.ToInt32(txtPort.Text);
                configData.IsHttps = Convert.ToBoolean(cmbProtocol.SelectedValue);
            }
            else if (chkCloud.IsChecked == true)
            {
                configData.ConnectionType = ConnectType.Cloud;
            }

            configData.Username = txtUsername.Text;
            configData.Password = txtPassword.Password;
            configData.IpAddress = txtIPAddress.Text;


            if (cmbCompany.HasItems)
            {
                // SelectedValue is the company ID, given by SelectedValuePath.
                configData.CompanyId = cmbCompany.SelectedValue.ToString();
            }

            if (cmbDevice.HasItems && cmbDevice.SelectedValue != null)
            {
                configData.DeviceId = cmbDevice.SelectedValue.ToString();
            }

            configData.OSDCameraName = (bool)chkOSDCameraName.IsChecked;
            configData.OnStartup = (bool)chkOnStartup.IsChecked;            

            // Compared before the new values are stored: a GPU change forces a rebuild because the
            // decoding options are set only when StartDisplays builds the context.
            if (configData.GPUDecoding != (bool) chkGpuDecoding.IsChecked || configData.GPUDecodingCount != (int) cmbGpuStreamCount.SelectedValue) 
                connectionDirty = true;

            configData.GPUDecoding = (bool) chkGpuDecoding.IsChecked;
            
            AutoRunRegistry(configData.OnStartup);
            
            // PRO FEATURES
            if (chkDailyRestart.IsChecked != null)
                configData.DailyRestart = (bool)chkDailyRestart.IsChecked;

            configData.DailyRestartTime = (int)cmbDailyRestartTime.SelectedValue;
            
            configData.GPUDecodingCount = (int)cmbGpuStreamCount.SelectedValue;


            // Reschedules the restart with the new values, then writes the file before the
            // displays are rebuilt.
            WatchdogServer.SetNextDailyRestartTime(configData.DailyRestart, configData.DailyRestartFrequency, configData.DailyRestartTime);
            configData.Save(configPath, ConfigFile);

            StartDisplays();
        }

        /// <summary>
        /// async void, so callers do not wait for it; each open display window is closed before any
        /// new one is made.
        /// </summary>
        private async void StartDisplays()
        {
            foreach (var dispControl in displayControls.Values)
            {                
                dispControl.CloseDisplay();
            }
            displayControls.Clear();

            if (connectionDirty)
            {
                // Cleared before signing in, so a failed sign-in returns with no display windows
                // and a later call rebuilds only if some handler sets the flag again.
                connectionDirty = false;

                // Releases the previous context, cloud session, cloud client manager and info
                // manager before new ones are made.
                Cleanup();
                
                oscarContextContainer = new OscarContextContainer();
                // The GPU options must be set before Start runs.
                oscarContextContainer.OscarContext.GpuEnabled = configData.GPUDecoding;
                Log.InfoFormat("GpuEnabled: {0}", oscarContextContainer.OscarContext.GpuEnabled);
                oscarContextContainer.OscarContext.MaxGpuDecoders = configData.GPUDecodingCount;
                oscarContextContainer.Start();

                // Authenticate
                cancelSource = new System.Threading.CancellationTokenSource();

                try
                {
                    // The final argument tells the authenticator whether this is a cloud
                    // connection; any result other than Success stops here.
                    var result = await userAuthenticator.Authenticate(txtUsername.Text, txtPassword.Password, cancelSource.Token, configData.ConnectionType == ConnectType.Cloud);

                    if (result != LoginResult.Success)
                        return;                    
                }
                catch (TaskCanceledException)
                {
                    return;
                }

                // Factory and manager are rebuilt so their device clients carry the session just
                // obtained.
                clientFactory = new DeviceClientFactory(taskScheduler, reactor.TimeProvider, userAuthenticator.AuthSession, sessionHeaders);
                clientManager = new DvrClientManager(clientFactory, reactor, new Uri(configData.CloudUrl));

                // Cleanup nulls cloudSession, so after a rebuild in cloud mode a new session is
                // always created; other modes leave it null.
                if (cloudSession == null && configData.ConnectionType == ConnectType.Cloud)
                {

                    var cloudUriBuilder = new UriBuilder(configData.CloudUrl);

                    // Port -1 drops any explicit port so the https default applies; for example,
                    // an http URL with port 8080 becomes an https URL with no port.
                    cloudUriBuilder.Scheme = Uri.UriSchemeHttps;
                    cloudUriBuilder.Port = -1;

                    cloudSession = new CloudSession(oscarContextContainer.OscarContext, cloudUriBuilder.Uri, userAuthenticator.AuthSession, sessionHeaders.SessionId, "stun.videocloud.example");

                    if (cloudClientManager == null)
                    {
                        cloudClientManager = new CloudClientManager(new CloudClientFactory(new Uri(configData.CloudUrl), sessionHeaders));
                    }

                    cloudClientManager.AuthSession = userAuthenticator.AuthSession;

                    if (cmbDevice != null && cmbDevice.SelectedItem != null)
                    {
                        var port = (cmbDevice.SelectedItem as DeviceDef).Port;
                        // The selected device's Port is stored as CloudPort; a null port becomes
                        // 0.
                        configData.CloudPort = port == null ? 0:  Convert.ToInt32(port);
                    }
                }

                // Ties the client manager, camera and permission retrievers, reactor, username and
                // cloudSession together; cloudSession is null outside cloud mode.
                dvrInfoManager = new DvrInfoManager(clientManager, new CameraRetriever(clientManager),
                                                    new PermissionRetriever(clientManager), reactor,
                                                    configData.Username, cloudSession, apiData);
                dvrInfoManager.UnencryptedPassword = configData.Password;

                // Stream tokens for the context come through the info manager and client manager
                // built just above.
                oscarContextContainer.OscarContext.StreamTokenRequesterFactory = new StreamTokenRetrieverFactory(dvrInfoManager,
                                                                                                        clientManager,
                                                                                                        taskScheduler,
                                                                                                        timeProvider);

                // The display factory shares the context container and cloud session, so every
                // display made afterwards uses this pipeline.
                videoDisplayFactory = new MultiVideoDisplayFactory(oscarContextContainer, cloudSession, taskScheduler);
            }


            // Only enabled displays with at least one pane get a window; with Display 0 enabled
            // with two panes and Display 1 disabled, only key 0 is added.
            for (int i = 0; i < configData.Displays.Count; i++)
            {
                if (!displayControls.ContainsKey(i) && configData.Displays[i].Enabled && configData.Displays[i].Panes.Count > 0)
                {
                    // Have to recreate new OscarDisplays after a connection or disconnect
                    displayControls.Add(i, new DisplayControl(reactor, dvrInfoManager, videoDisplayFactory));
                    displayControls[i].InitializeDisplays(configData, i);
                }
            }
        }

        private async void btnDVRInitialize_Click(object sender, RoutedEventArgs e)
        {
            // The camera fetch runs first, then the flag makes the next StartDisplays sign in
            // again and rebuild for this recorder.
            await GetCameraList();
            connectionDirty = true;
        }

        /// <summary>
        /// Checks the fields for the selected connection type, builds a device client, fetches
        /// cameras and hands them to every display tab; every failure ends up as a status message.
        /// </summary>
        private async Task GetCameraList()
        {
            AdvancedFormat = false;

            try
            {
                connectionStatus.SetDeviceStatus("", ConnectionStatusState.LabelHidden);

                displayTabs.ForEach(tab => ((DisplaySettings) tab.Content).ClearCameraList());
                // Reset on each call; each branch below sets it when the camera source differs
                // from the saved config.
                newRecorder = false;

                if (chkLocalDVR.IsChecked == true)
                {
                    connectionStatus.SetStatus("", ConnectionStatusState.LabelHidden);

                    // Local modes reject an address containing @, since email addresses are the
                    // cloud sign-in name.
                    if (txtUsername.Text.Contains("@"))
                    {
                        connectionStatus.SetStatus("UsernameInvalid", ConnectionStatusState.Error);
                        return;
                    }
                    if (string.IsNullOrEmpty(txtUsername.Text))
                    {
                        connectionStatus.SetStatus("EnterUsername", ConnectionStatusState.Error);
                        return;
                    }
                    if (String.IsNullOrEmpty(txtLocalPort.Text))
                    {
                        connectionStatus.SetStatus("EnterPort", ConnectionStatusState.Error);
                        return;
                    }

                    // The saved config counts as a different recorder if its address is not
                    // LOCAL_HOST or it was saved in cloud mode.
                    if (configData.IpAddress.Equals(Constants.LOCAL_HOST) == false || configData.ConnectionType == ConnectType.Cloud)
                        newRecorder = true;

                    // Local DVR mode always connects to LOCAL_HOST with the local port and
                    // protocol; txtIPAddress is not used.
                    deviceClient = clientFactory.CreateDirectClient(Constants.LOCAL_HOST, Convert.ToInt32(txtLocalPort.Text), Convert.ToBoolean(cmbLocalProtocol.SelectedValue), new DotNetCredential(txtUsername.Text, txtPassword.Password));
                    await apiData.GetCameras(deviceClient);
                }
                else if (chkLocalNetwork.IsChecked == true)
                {

                    connectionStatus.SetStatus("", ConnectionStatusState.LabelHidden);

                    if (txtUsername.Text.Contains("@"))
                    {
                        connectionStatus.SetStatus("UsernameInvalid", ConnectionStatusState.Error);
                        return;
                    }
                    if (string.IsNullOrEmpty(txtUsername.Text))
                    {
                        connectionStatus.SetStatus("EnterUsername", ConnectionStatusState.Error);
                        return;
                    }
                    if (String.IsNullOrEmpty(txtPort.Text))
                    {
                        connectionStatus.SetStatus("EnterPort", ConnectionStatusState.Error);
                        return;
                    }
                    if (String.IsNullOrEmpty(txtIPAddress.Text))
                    {
                        connectionStatus.SetStatus("EnterIPAddress", ConnectionStatusState.Error);
                        return;
                    }

                    // The saved config counts as a different recorder if the saved address differs
                    // from the typed one or it was saved in cloud mode.
                    if (configData.IpAddress.Equals(txtIPAddress.Text) == false || configData.ConnectionType == ConnectType.Cloud)
                        newRecorder = true;

                    deviceClient = clientFactory.CreateDirectClient(txtIPAddress.Text, Convert.ToInt32(txtPort.Text), Convert.ToBoolean(cmbProtocol.SelectedValue), new DotNetCredential(txtUsername.Text, txtPassword.Password));
                    await apiData.GetCameras(deviceClient);
                }
                else if (chkCloud.IsChecked == true)
                {
                    if (String.IsNullOrEmpty(txtUsername.Text))
                    {
                        connectionStatus.SetStatus("EnterEmail", ConnectionStatusState.Error);
                        return;
                    }

                    if (cmbCompany.SelectedValue == null)
                    {
                        connectionStatus.SetDeviceStatus("SelectCompany", ConnectionStatusState.Error);
                        return;
                    }

                    if (cmbDevice.SelectedValue == null)
                    {
                        connectionStatus.SetDeviceStatus("SelectDevice", ConnectionStatusState.Error);
                        return;
                    }

                    // In cloud mode the recorder counts as new only when the saved config is not a
                    // cloud one.
                    if (configData.ConnectionType != ConnectType.Cloud)
                        newRecorder = true;

                    // btnGetCompanies_Click sets clientManager to null, so after a new sign-in
                    // this rebuilds it with that sign-in's session.
                    if (clientManager == null)
                    {
                        clientFactory = new DeviceClientFactory(taskScheduler, reactor.TimeProvider, userAuthenticator.AuthSession, sessionHeaders);
                        clientManager = new DvrClientManager(clientFactory, reactor, new Uri(configData.CloudUrl));
                    }
                    
                    var dvr = new Model.Dvr
                    {
                        UserName = txtUsername.Text,
                        CloudId = cmbDevice.SelectedValue.ToString(),
                        CompanyId = cmbCompany.SelectedValue.ToString()
                    };

                    // The selected device must be a DeviceDef; its Port becomes the Dvr port, with
                    // null giving 0.
                    var port = (cmbDevice.SelectedItem as DeviceDef).Port;
                    dvr.Port = port == null ? 0 : Convert.ToInt32(port);

                    deviceClient = clientManager.GetWebServiceClient(dvr);
                    IPermissionRetriever permissionRetriever = new PermissionRetriever(clientManager);
                    // Permissions are fetched for this Dvr before its cameras are requested.
                    await permissionRetriever.RetrieveDvrPermissionsAsync(dvr);
                    await apiData.GetCameras(deviceClient);
                }

                // Skipped during LoadConfiguration, so the automatic fetch at startup keeps saved
                // pane assignments.
                if (newRecorder && loadConfigComplete)
                    configData.ClearPanes();

                // Cameras whose State is not the exact string "InService" are dropped before the
                // tabs see the list.
                apiData.Cameras.Cameras.RemoveAll(r => r.State != "InService");

                // Every display tab gets the same filtered camera list.
                displayTabs.ForEach(tab => ((DisplaySettings)tab.Content).SetCameraList(apiData.Cameras));
                
                if (chkCloud.IsChecked == true)
                    connectionStatus.SetDeviceStatus("DeviceInfoSuccesfull", ConnectionStatusState.Success);
                else
                    connectionStatus.SetStatus("SuccesfullyConnected", ConnectionStatusState.Success);
            }
            catch (Exception ex)
            {
                // The catch covers the checks above too: an overflowing port such as 99999999999
                // throws in Convert.ToInt32 and, outside cloud mode, shows LoginFailed; a local
                // DVR error whose message contains 404 shows NoRecorder.
                if (chkCloud.IsChecked == true)
                    connectionStatus.SetDeviceStatus("DeviceInfoFailed", ConnectionStatusState.Error);
                else if (chkLocalDVR.IsChecked == true && ex.Message.Contains("404"))
                    connectionStatus.SetStatus("NoRecorder", ConnectionStatusState.Error);
                else
                    connectionStatus.SetStatus("LoginFailed", ConnectionStatusState.Error);
            }
        }

        private async void cmbCompany_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Ignores selections made while the config is loading.
            if (!loadConfigComplete)
                return;

            // The device list is cleared before the company check, so it is emptied even when no
            // companies are listed.
            cmbDevice.Items.Clear();

            if (cmbCompany.HasItems)
            {
                try
                {
                    // A null manager, for example after Cleanup, is rebuilt and signed in with the
                    // saved credentials, not the text box values.
                    if (cloudClientManager == null)
                    {
                        cloudClientManager = new CloudClientManager(new CloudClientFactory(new Uri(configData.CloudUrl), sessionHeaders));

                        cancelSource = new System.Threading.CancellationTokenSource();

                        try
                        {
                            var result = await userAuthenticator.Authenticate(configData.Username, configData.Password, cancelSource.Token);

                            if (result != LoginResult.Success)
                                return;
                        }
                        catch (TaskCanceledException)
                        {
                            return;
                        }

                        cloudClientManager.AuthSession = userAuthenticator.AuthSession;
                    }

                    // SelectedValue is the chosen company ID.
                    await apiData.GetDevices(cloudClientManager.GetCloudClient(cmbCompany.SelectedValue.ToString()));

                    if (apiData.Devices.Devices.Count() > 0)
                    {
                        apiData.Devices.Devices.ForEach(device => { cmbDevice.Items.Add(device); });
                        // Picking the first device fires cmbDevice_SelectionChanged, which fetches
                        // that device's cameras.
                        cmbDevice.SelectedIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Unable to retrieve list of devices. Error: " + ex.Message);
                    connectionStatus.SetDeviceStatus("CompanyDevicesFailed", ConnectionStatusState.Error);
                }
            }


        }

        private async void cmbDevice_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Acts only when both a company and a device are selected and loading is complete;
            // clearing the device list yields a null value and is ignored.
            if (cmbDevice.SelectedValue != null && cmbCompany.SelectedValue != null && loadConfigComplete)
            {
                newRecorder = true;
                await GetCameraList();
            }
        }

        private void txtLocalPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typed text containing a non-digit is marked handled and so rejected; typing 8
            // passes, while 8a is blocked.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void txtPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same digits-only rule as the local port box.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close request without userExiting, such as the window close command, is cancelled
            // and the window goes to the tray.
            if (userExiting)
            {
                notifyIcon.Visible = false;
                foreach (var display in displayControls.Values)
                {
                    display.CloseDisplay();
                }
                Cleanup();
                try
                {
                    // runwd is removed only on a real exit; a failed delete is only logged.
                    File.Delete(configPath + @"\runwd");
                }
                catch (Exception ex)
                {
                    Log.Error("Unable to delete runwd file. Error: " + ex.Message);
                }
            }
            else
            {
                ChangeWindowState(true);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Stops the context, disposes the cloud session and info manager and drops the cloud
        /// client manager, nulling each so a repeated call does nothing and StartDisplays builds
        /// fresh ones.
        /// </summary>
        private void Cleanup()
        {
            if(oscarContextContainer != null)
            {
                oscarContextContainer.Stop();
                oscarContextContainer = null;
            }

            if(cloudSession != null)
            {
                cloudSession.Dispose();
                cloudSession = null;
            }

            cloudClientManager = null;

            if(dvrInfoManager != null)
            {
                dvrInfoManager.Dispose();
                dvrInfoManager = null;
            } 
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help button's context menu on a normal click.
            btnHelp.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Writes or removes the current user's Run-key value holding this assembly's path, so the
        /// app starts at logon only when enabled.
        /// </summary>
        private void AutoRunRegistry(bool enabled)
        {
            try
            {
                // Opened writable; if the key is missing the call returns null and the exception
                // below shows as a message box.
                RegistryKey rk =
                    Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);

                string rkValue = rk.GetValue("SpotMonitor", "").ToString();

                if (enabled)
                    rk.SetValue("SpotMonitor", Assembly.GetExecutingAssembly().Location);
                else if (rkValue != "")
                    rk.DeleteValue("SpotMonitor", false);

                rk.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Marks the mouse event handled so it stops routing further.
        /// </summary>
        private void StopContextMenuShowing(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The custom close button hides to the tray instead of exiting.
        /// </summary>
        private void btnTitleClose_Click(object sender, RoutedEventArgs e)
        {
            this.ChangeWindowState(true);
        }

        /// <summary>
        /// Minimizes to the taskbar without going to the tray.
        /// </summary>
        private void btnTitleMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Needed because the chrome has no caption area; only the left button starts a drag.
        /// </summary>
        private void MainWindowHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void HelpItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help file through the shell by its relative path.
            System.Diagnostics.Process.Start(HelpFile);
        }

        private void AboutItem_Click(object sender, RoutedEventArgs e)
        {
            // Shown as a modal dialog owned by this window, so it stays above it and blocks it
            // until closed.
            var aboutPage = new AboutView();
            aboutPage.Owner = this;
            aboutPage.ShowDialog();

        }

        private void cmbLocalProtocol_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Skipped during loading so the saved custom port set by LoadConfiguration is not
            // replaced by a default.
            if (!loadConfigComplete) return;

            
            // HTTPS selects the default HTTPS port and HTTP the default HTTP port, overwriting
            // whatever the user typed.
            if (Convert.ToBoolean(cmbLocalProtocol.SelectedValue) == true)
                txtLocalPort.Text = Constants.DEFAULT_HTTPS_PORT.ToString();
            else
                txtLocalPort.Text = Constants.DEFAULT_HTTP_PORT.ToString();
        }


        private void cmbProtocol_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Same loading guard and port reset as the local protocol box, applied to the network
            // port.
            if (!loadConfigComplete) return;

            if (Convert.ToBoolean(cmbProtocol.SelectedValue) == true)
                txtPort.Text = Constants.DEFAULT_HTTPS_PORT.ToString();
            else
                txtPort.Text = Constants.DEFAULT_HTTP_PORT.ToString();
        }
    }
}
