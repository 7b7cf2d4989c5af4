/*
 * Runs one configured display. InitializeDisplays turns the config into a DVR host and fetches its
 * camera list. It then builds a video surface and division layout, streams the first pane's
 * cameras into a render view model, and shows them in a window on the configured monitor. Three
 * dispatcher timers then share that state: one cycles the display's panes, one tracks whether any
 * camera has media and sets the watchdog's reply, and one re-places the window when the screen
 * count changes. Power events pause and resume this work, reading state that only
 * InitializeDisplays sets. CloseDisplay tears down the surface and window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using LandaTia.Core;
using LandaTia.Core.Exec;
using LandaTia.Video;
using LandaTia.Video.Interfaces;
using WinSpotMonitor.Interfaces;
using WinSpotMonitor.Model;
using WinSpotMonitor.ViewModels;
using WinSpotMonitor.ViewModels.Interfaces;
using log4net;
using System.Windows.Forms;
using System.Threading;

namespace WinSpotMonitor
{
    // ReSharper disable ClassNeverInstantiated.Global
    internal class DisplayControl : DisposableBase, IDivisionSurface
    {
        /// <summary>
        /// One OSD settings object is handed to every camera and render view model created here;
        /// InitializeDisplays sets its visibility from the config.
        /// </summary>
        private readonly OsdSettingsViewModel osdSettingsViewModel;
        /// <summary>
        /// Read-only view over cameraVideos for outside callers; it follows every change to the
        /// underlying collection.
        /// </summary>
        private readonly ReadOnlyObservableCollection<ICameraVideoViewModel> readOnlyCameraVideos;
        private readonly IReactor reactor;
        private readonly ObservableCollection<ICameraVideoViewModel> cameraVideos;
        private readonly IDvrInfoManager dvrInfoManager;
        private readonly IMultiVideoDisplayFactory videoDisplayFactory;
        private Config config;
        private RenderVideoView displayWindow;
        private readonly Constants constants = new Constants();
        private IDivisionManager divisionManager;
        private VideoSurfaceManager surfaceManager;
        /// <summary>
        /// These are DispatcherTimers, so their Tick handlers run on the dispatcher of the thread
        /// that constructed this control. None of them is started by the constructor.
        /// </summary>
        private readonly DispatcherTimer sequenceTimer = new DispatcherTimer(DispatcherPriority.Normal);
        private readonly DispatcherTimer videoStatusTimer = new DispatcherTimer(DispatcherPriority.Normal);
        private readonly DispatcherTimer displayCheckTimer = new DispatcherTimer(DispatcherPriority.Normal);
        /// <summary>
        /// Index into the current display's Panes. InitializeDisplays resets it to 0, and the
        /// sequence tick advances it, wrapping to 0 after the last pane.
        /// </summary>
        private int currentPaneIndex;
        private int displayNum;

        private static readonly ILog Log = LogManager.GetLogger(typeof(App));
        private readonly ObservableCollection<IRenderVideoViewModel> renderVideoViewModels;
        private IRenderVideoViewModel currentVideoViewModel;
        private DvrInfo dvrInfo;
        /// <summary>
        /// Set on suspend. Resume restores video and timers only when this is set, so a resume
        /// without an earlier suspend does nothing.
        /// </summary>
        private bool isSleeping = false;
        /// <summary>
        /// Last time any camera reported media present. Because it starts at construction time, a
        /// loss alert needs five minutes without media counted from then.
        /// </summary>
        private DateTime lastVideoDateTime = DateTime.Now;
        /// <summary>
        /// Starts equal to lastVideoDateTime, so the first loss alert also needs more than five
        /// minutes since construction.
        /// </summary>
        private DateTime lastVideoLossSentTime;
        private const int VideoLossDelay = 5; // min
        /// <summary>
        /// False at start, so the first status tick that sees media sets the watchdog reply to
        /// restored.
        /// </summary>
        private bool videoRestoreSent = false;
        /// <summary>
        /// Screen count at the last window placement; the display check compares the current count
        /// against it.
        /// </summary>
        private int screenCount;

        /// <summary>
        /// Wires the timer handlers and intervals but starts no timer; the sequence interval is set
        /// per pane later. PowerModeChanged is a static event, so OnDisposeManagedResources must
        /// detach it or this instance stays referenced.
        /// </summary>
        public DisplayControl(IReactor reactor, IDvrInfoManager dvrInfoManager, IMultiVideoDisplayFactory videoDisplayFactory)
        {
            this.reactor = reactor;
            this.dvrInfoManager = dvrInfoManager;
            this.videoDisplayFactory = videoDisplayFactory;
            
            cameraVideos = new ObservableCollection<ICameraVideoViewModel>();
            readOnlyCameraVideos = new ReadOnlyObservableCollection<ICameraVideoViewModel>(cameraVideos);
            osdSettingsViewModel = new OsdSettingsViewModel(OsdInfo.DefaultOsd);

            renderVideoViewModels = new ObservableCollection<IRenderVideoViewModel>();

            sequenceTimer.Tick += sequenceTimer_Tick;
            videoStatusTimer.Tick += videoStatusTimer_Tick;

            videoStatusTimer.Interval = TimeSpan.FromSeconds(1);

            SystemEvents.PowerModeChanged += OnPowerChange;

            lastVideoLossSentTime = lastVideoDateTime;

            displayCheckTimer.Tick += displayCheckTimer_Tick;
            displayCheckTimer.Interval = TimeSpan.FromSeconds(5);
        }
        
        /// <summary>
        /// Runs every second. Example: last media at 10:00:00 and no alert in the past five
        /// minutes. At 10:05:00 the gap reaches five minutes, and a loss alert goes out once more
        /// than five minutes have also passed since the previous alert. While video stays lost, the
        /// alert repeats about every five minutes.
        /// </summary>
        void videoStatusTimer_Tick(object sender, EventArgs e)
        {
            // A single camera with media present is enough to refresh the time.
            foreach (ICameraVideoViewModel cam in cameraVideos)
            {
                if (cam.GetVideoStatus() == MediaStatus.MediaPresent)
                {
                    lastVideoDateTime = DateTime.Now;
                }
            }

            if (DateTime.Now.Subtract(lastVideoDateTime).TotalMinutes >= VideoLossDelay) //no cameras running in X minutes
            {
                if (DateTime.Now.Subtract(lastVideoLossSentTime).TotalMinutes > VideoLossDelay) //last message sent X minutes ago
                {
                    // Only swaps the reply the watchdog server gives its next client. Clearing
                    // videoRestoreSent lets returning media be reported again.
                    WatchdogServer.SendVideoLossAlert();
                    videoRestoreSent = false;
                    lastVideoLossSentTime = DateTime.Now;
                }
            }
            else //cameras are playing
            {
                if (videoRestoreSent == false)
                {
                    // Restored is sent when media was seen within the last ten seconds, which
                    // includes this tick. If the last media is between ten seconds and five
                    // minutes old, nothing is sent.
                    if (DateTime.Now.Subtract(lastVideoDateTime).TotalSeconds < 10) //cameras were recently playing
                    {
                        WatchdogServer.SendVideoRestored();
                        videoRestoreSent = true;
                    }
                }
            }
        }

        /// <summary>
        /// Pauses sequencing and the video status check and hides video on suspend, then shows the
        /// current view and restarts the status check, and the sequence timer when sequencing, on
        /// resume.
        /// </summary>
        private void OnPowerChange(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    if (isSleeping)
                    {
                        // Blocks this handler for 15 seconds before video is shown again.
                        Thread.Sleep(15000);//give the SDK some time to restore SSL connection
                        // The current view, if the display has one, is shown again; sequencing
                        // only makes sense on an enabled display with at least two panes.
                        currentVideoViewModel?.Show();
                        if (config.Displays[displayNum].Enabled && config.Displays[displayNum].Sequence && config.Displays[displayNum].Panes.Count > 1)
                        {
                            // Resumes with the delay of the pane that was showing at suspend,
                            // since currentPaneIndex is not changed by suspending.
                            sequenceTimer.Interval = TimeSpan.FromSeconds(config.Displays[displayNum].Panes[currentPaneIndex].Delay);
                            sequenceTimer.Start();
                        }
                        // Ticks paused during suspend leave lastVideoDateTime stale. After a sleep
                        // of five minutes or more, the first tick reports loss unless a camera
                        // already has media or an alert went out within the last five minutes.
                        videoStatusTimer.Start();
                    }
                    break;
                case PowerModes.Suspend:
                    isSleeping = true;
                    if (sequenceTimer.IsEnabled) sequenceTimer.Stop();
                    videoStatusTimer.Stop();
                    // Hiding the view also makes sequenceTimer_Tick skip pane changes until the
                    // window is visible again.
                    currentVideoViewModel?.Hide();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds a new render video view model, as <see cref="RenderVideoViewModels"/>
        /// </summary>
        public void AddRenderVideoViewModel()
        {
            IRenderVideoViewModel renderViewModel;
            // Locking a null surfaceManager throws ArgumentNullException, so this works only after
            // InitializeDisplays has created the surface. The lock serializes creation with
            // AddCameraVideoViewModel.
            lock (surfaceManager)
            {
                renderViewModel = surfaceManager.CreateRenderVideoViewModel(osdSettingsViewModel);
            }
            // Panes removed inside the render view model are re-raised as this control's
            // CameraPaneRemoved.
            renderViewModel.CameraPaneRemoved += RenderVideoViewModelOnCameraPaneRemoved;
            RenderVideoViewModels.Add(renderViewModel);
        }

        /// <summary>
        /// Adds a new camera video view model, as <see cref="CameraVideos"/>
        /// </summary>
        public void AddCameraVideoViewModel()
        {
            //use lock to prevent simultaneous modification,not UI thread so invoking dispatcher will not be necessary
            lock (surfaceManager)
            {
                ICameraVideoViewModel cameraVideo = surfaceManager.CreateCameraVideo(osdSettingsViewModel);
                // A remove-all request from any camera empties every render view model through
                // OnRemoveAllCameras.
                cameraVideo.RemoveAllCameras += OnRemoveAllCameras;
                cameraVideos.Add(cameraVideo);
            }
        }

        /// <summary>
        /// Removes <see cref="CameraVideos"/>.Remove(index)
        /// </summary>
        /// <param name="index"></param>
        public void RemoveCameraVideoViewModel(int index)
        {
            // An index outside cameraVideos throws ArgumentOutOfRangeException before anything
            // changes. The event is raised first, while the camera id is still available. The
            // camera is then removed, detached, disposed and dropped from the collection.
            ICameraVideoViewModel cameraVideo = cameraVideos[index];

            EventNotifier.NotifyEvent(this, CameraPaneRemoved, cameraVideo.CameraId);

            cameraVideo.Remove.Execute(null);
            cameraVideo.RemoveAllCameras -= OnRemoveAllCameras;
            cameraVideo.Dispose();
            cameraVideos.Remove(cameraVideo);
        }

        /// <summary>
        /// Removes <see cref="RenderVideoViewModels"/>.Remove(index)
        /// </summary>
        /// <param name="index"></param>
        public void RemoveRenderVideoViewModel(int index)
        {
            // Clears, detaches and disposes the entry before RemoveAt shifts the later entries
            // down by one.
            renderVideoViewModels[index].Clear();
            renderVideoViewModels[index].CameraPaneRemoved -= RenderVideoViewModelOnCameraPaneRemoved;
            renderVideoViewModels[index].Dispose();
            renderVideoViewModels.RemoveAt(index);
        }

        /// <summary>
        /// Removes all render video view models
        /// </summary>
        public void RemoveRenderVideoViewModelAll()
        {
                // Entries are cleaned up inside the loop, and the collection is emptied only
                // afterwards. Changing an ObservableCollection during foreach makes the enumerator
                // throw InvalidOperationException.
                foreach (IRenderVideoViewModel wm in renderVideoViewModels)
                {
                    wm.Clear();
                    wm.CameraPaneRemoved -= RenderVideoViewModelOnCameraPaneRemoved;
                    wm.Dispose();
                }
                renderVideoViewModels.Clear();
        }

        public ObservableCollection<IRenderVideoViewModel> RenderVideoViewModels { get { return renderVideoViewModels; } }
        public ReadOnlyObservableCollection<ICameraVideoViewModel> CameraVideos { get { return readOnlyCameraVideos; } }

        protected override void OnDisposeManagedResources()
        {
            // Only the timers and the static power event are released here; the window and video
            // surface are released by CloseDisplay.
            sequenceTimer.Tick -= sequenceTimer_Tick;
            sequenceTimer.Stop();
            videoStatusTimer.Tick -= videoStatusTimer_Tick;
            videoStatusTimer.Stop();
            displayCheckTimer.Tick -= displayCheckTimer_Tick;
            displayCheckTimer.Stop();
            SystemEvents.PowerModeChanged -= OnPowerChange;
        }

        /// <summary>
        /// Being async void, callers cannot await completion, and an exception thrown after the
        /// await surfaces on the captured context instead of being returned.
        /// </summary>
        public async void InitializeDisplays(Config config, int displayNum)
        {
            // Each initialization starts sequencing from the first pane.
            currentPaneIndex = 0;
            this.displayNum = displayNum;
            
            renderVideoViewModels.Clear();

            this.config = config; 

            // Both OSD flags follow the single OSDCameraName setting.
            osdSettingsViewModel.OsdVisible = config.OSDCameraName;
            osdSettingsViewModel.CameraNameVisible = config.OSDCameraName;

            //get host info from dvr info manager
            Dvr currentHost = new Dvr() { UserName = config.Username };
            // Cloud connections identify the recorder by device id, company id and cloud port.
            // Other types use a host name with the configured port and HTTPS flag, and Localhost
            // puts the local host constant in both the name and the resolved address.
            if (config.ConnectionType == ConnectType.Cloud)
            {
                currentHost.CloudId = config.DeviceId;
                currentHost.CompanyId = config.CompanyId;
                currentHost.Port = config.CloudPort;
            }
            else
            {
                currentHost.SecureHttp = config.IsHttps;
                currentHost.Port = config.Port;
                if (config.ConnectionType == ConnectType.Localhost)
                {
                    currentHost.HostName = Constants.LOCAL_HOST;
                    currentHost.ResolvedIpAddress = Constants.LOCAL_HOST;
                }
                else
                {
                    currentHost.HostName = config.IpAddress;
                    currentHost.ResolvedIpAddress = config.IpAddress;
                }
            }
            // Without a DVR info manager, no surface, window or timer is created.
            if (dvrInfoManager == null) return;
            // Continues on the captured context once the DVR's info, including its camera list,
            // has arrived.
            dvrInfo = await dvrInfoManager.RetrieveDvrInfoAsync(currentHost);

            //create video surface
            surfaceManager = new VideoSurfaceManager(videoDisplayFactory, reactor, dvrInfoManager);

            //create divisions and start streaming

            if (config.Displays[displayNum].Enabled && config.Displays[displayNum].Panes.Count > 0)
            {
                // Serialized with view model creation, which locks the same surface manager.
                lock (surfaceManager)
                {
                    // This control is passed as the division surface, and renderVideoViewModels
                    // was cleared above. So the entry read below at index 0 comes from
                    // AddRenderVideoViewModel calls made during this division setup.
                    divisionManager = surfaceManager.CreateDivisionManager(null, this);
                    // Finds the option whose Name equals the pane's division name and takes its
                    // Value; with no match the result is null.
                    var div = constants.DivisionOptions.Where(w => w.Name == config.Displays[displayNum].Panes[currentPaneIndex].Division).Select(s => s.Value).FirstOrDefault();

                    divisionManager.ChangeDivision(div);
                }

                currentVideoViewModel = renderVideoViewModels[0];
                //add the cameras to the top left location
                //using each pane 
                foreach (var camera in config.Displays[displayNum].Panes[currentPaneIndex].Cameras)
                {
                    // A stream name containing "high" in any case, such as "MainHigh", selects
                    // high quality; any other name, such as "Sub", selects low quality.
                    StreamName stream = camera.StreamName.ToLower().Contains("high") ? StreamName.HIGH_QUALITY : StreamName.LOW_QUALITY;
                    // The configured camera id is matched against the DVR's list, giving null when
                    // the DVR does not list it. Positions are 1-based in the config, so "3"
                    // becomes index 2.
                    currentVideoViewModel.StartStreaming(dvrInfo.Cameras.Where(c => c.Id == camera.Id).FirstOrDefault(),
                                                         stream,
                                                         dvrInfo,
                                                         Convert.ToInt32(camera.Position) - 1,
                                                         config.Displays[displayNum].Panes[currentPaneIndex].FillMode,
                                                         false);
                }
                // Passed by ref, so the view's constructor can replace currentVideoViewModel; the
                // calls below use whatever the field holds afterwards.
                displayWindow = new RenderVideoView(ref currentVideoViewModel);//pass by reference

                positionDisplayWindow();

                // Live video starts only after the window has been placed and shown.
                surfaceManager.Display.StartLive();
                currentVideoViewModel.Show();
                // Screen-count checks run only for displays that received a window.
                displayCheckTimer.Start();
            }

            // A disabled display has no window to sequence.
            if (config.Displays[displayNum].Enabled && config.Displays[displayNum].Sequence && config.Displays[displayNum].Panes.Count > 1)
            {
                // The first pane switch happens after the first pane's delay, given in seconds.
                sequenceTimer.Interval = TimeSpan.FromSeconds(config.Displays[displayNum].Panes[currentPaneIndex].Delay);
                sequenceTimer.Start();
            }

            // Status monitoring starts even for a disabled display or one without panes, so with
            // no camera reporting media it reports loss after five minutes.
            videoStatusTimer.Start();
        }

        private void positionDisplayWindow()
        {
            // Screen bounds are in physical pixels, while WPF positions use units of 1/96 inch. At
            // 144 DPI the factor is 1.5, so a screen whose left edge is at 2880 pixels gets Left
            // 1920.
            double dpiScaleFactor = Convert.ToDouble(DpiForMonitor.GetSystemDpi()) / 96;

            // Stored so displayCheckTimer_Tick can detect screens being added or removed.
            screenCount = System.Windows.Forms.Screen.AllScreens.Length;
            bool monitorFound = false;
            //set window to specific display, when specific original display is not found the program will default to primary screen
            foreach (var curScreen in System.Windows.Forms.Screen.AllScreens)
            {
               // Matches the last character of the screen's device name, such as the "2" of a name
               // ending in DISPLAY2, against the configured monitor text. The loop does not stop
               // at a match, so if several screens match, the last one places the window.
               if (config.Displays[displayNum].Monitor.Contains(curScreen.DeviceName[curScreen.DeviceName.Length - 1].ToString()))
                {
                    //set location
                    displayWindow.Top = curScreen.Bounds.Top / dpiScaleFactor;
                    displayWindow.Left = curScreen.Bounds.Left / dpiScaleFactor;
                    monitorFound = true;
                }
            }
            if (!monitorFound) Log.Warn($"Configured display {config.Displays[displayNum].Monitor} cannot be found.");

            try
            {
                displayWindow.Show();
                //dirty trick to get maximized window position adjusted to current monitor.
                //http://stackoverflow.com/questions/11655105/window-isnt-maximized-correctly-shifted-to-the-left
                displayWindow.WindowState = WindowState.Normal;
                displayWindow.WindowState = WindowState.Maximized;
            }
            catch (Exception e)
            {
                // Only the message is logged, and the method returns normally to its caller.
                Log.Error("An error occurred while preparing the display window: " + e.Message);
            }
        }

        /// <summary>
        /// Verifies screens are properly assigned after hardware change
        /// </summary>
        void displayCheckTimer_Tick(object sender, EventArgs e)
        {
            // With no screens the count is set to 0, so when screens return the count differs and
            // the window is placed again.
            if (System.Windows.Forms.Screen.AllScreens.Length == 0)
            {
                screenCount = 0;
                return;
            }

            // Only a change in the number of screens triggers placement; a hardware change that
            // keeps the count does not.
            if (System.Windows.Forms.Screen.AllScreens.Length != screenCount)
            {
                Log.Info("Change in screen count detected. Attempting to restore video display locations.");
                positionDisplayWindow();
            }
        }

        public void CloseDisplay()
        {
            // Handlers are detached as well as stopped, so these timers cannot run their handlers
            // on this instance again even if started.
            sequenceTimer.Tick -= sequenceTimer_Tick;
            sequenceTimer.Stop();

            displayCheckTimer.Tick -= displayCheckTimer_Tick;
            displayCheckTimer.Stop();

            videoStatusTimer.Tick -= videoStatusTimer_Tick;
            videoStatusTimer.Stop();

            if (renderVideoViewModels != null)
            {
                RemoveRenderVideoViewModelAll();
            }

            if (currentVideoViewModel != null)
            {
                currentVideoViewModel.Dispose();
            }

            //a new surface must be created with a new instance of the display control and not reused when switching displays.
            if (surfaceManager != null)
            {
                // The display is reset before it and the surface manager are disposed.
                surfaceManager.Display.Reset();
                ((IDisposable)surfaceManager.Display).Dispose();
                surfaceManager.Dispose();
            }

            if (displayWindow != null)
            {
                displayWindow.Close();
            }
        }

        /// <summary>
        /// Raised with the camera id when a camera pane is removed, either directly or from inside
        /// a render view model.
        /// </summary>
        public event EventHandler<string> CameraPaneRemoved;

        private void RenderVideoViewModelOnCameraPaneRemoved(object sender, string cameraId)
        {
            EventNotifier.NotifyEvent(this, CameraPaneRemoved, cameraId);
        }

        /// <summary>
        /// divisionManager exists only after InitializeDisplays built a layout for an enabled
        /// display with panes. The layout is refreshed after every render view model has been
        /// emptied.
        /// </summary>
        private void OnRemoveAllCameras(object sender, EventArgs e)
        {
            foreach (var renderVideoViewModel in renderVideoViewModels)
            {
                renderVideoViewModel.RemoveAllCameras();
            }
            divisionManager.UpdateDivision(true);
        }

        private delegate void RenderVideoViewModelAdd(IRenderVideoViewModel renderViewModel);

        /// <summary>
        /// Changes layout and switches camera on timer tick event
        /// </summary>
        void sequenceTimer_Tick(object sender, EventArgs e)
        {
            // While the window is hidden, for example after a suspend, the tick returns without
            // advancing the pane.
            if (!displayWindow.IsVisible || config.Displays[displayNum].Panes.Count == 0) return;

            // With three panes, index 2 becomes 3, which wraps to 0.
            currentPaneIndex++; //get next layout pane
            //reset to beginning of array if at end
            if (currentPaneIndex >= config.Displays[displayNum].Panes.Count)
            {
                currentPaneIndex = 0;
            }
            // Set before the switch, so the new pane's delay decides how long that pane stays on
            // screen.
            sequenceTimer.Interval = TimeSpan.FromSeconds(config.Displays[displayNum].Panes[currentPaneIndex].Delay);

            bool changeDivision = false;//used to prevent calls to changeDivision except when switching between to different divisions.

            string newDivision = constants.DivisionOptions.Where(w => w.Name == config.Displays[displayNum].Panes[currentPaneIndex].Division).Select(s => s.Value).FirstOrDefault();
            //check if the division should be changed, will set the differentDivision to true, to prevent unneeded layout changes (and video interruptions)
            changeDivision = divisionManager.CurrentDivisionItemViewModel.Name != newDivision;

            if (changeDivision)
            {
                divisionManager.ChangeDivision(newDivision);
            }
            // Cameras are removed and restarted on every tick, even when the division is
            // unchanged.
            currentVideoViewModel.RemoveAllCameras();//remove current cameras

            foreach (var camera in config.Displays[displayNum].Panes[currentPaneIndex].Cameras)
            {
                StreamName stream = camera.StreamName.ToLower().Contains("high") ? StreamName.HIGH_QUALITY : StreamName.LOW_QUALITY;
                currentVideoViewModel.StartStreaming(dvrInfo.Cameras.Where(c => c.Id == camera.Id).FirstOrDefault(),
                                                     stream,
                                                     dvrInfo,
                                                     Convert.ToInt32(camera.Position) - 1, //decrement to get proper value from config to call Sdk functions
                                                     config.Displays[displayNum].Panes[currentPaneIndex].FillMode,
                                                     false);
            }

            if (changeDivision)
            {
                currentVideoViewModel.Show();//Hide and Show are not needed in the changeDivision method itself, just after division changes in sequence event
            }
        }
    }
}
