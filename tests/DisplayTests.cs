/*
 * Exercises the live video display without its window. Each test builds a Surface over a
 * MultiVideoDisplay that is created from a started OscarContextContainer, whose stream tokens come
 * from the shared TokenFactory. DivisionManager drives the Surface to add and remove panes and
 * pages as layouts change, while the CameraVideoViewModel instances that Surface creates stream a
 * recorder's cameras through that display. The constructor must set the token factory before
 * starting the container, and it builds the display only after that; Dispose stops the container
 * again. Recorder and Camera assemble in-memory recorder and camera records with predictable
 * stream URLs, so the assertions can compare them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LandaTia.Core.Exec;
using LandaTia.Video;
using LandaTia.Video.Interfaces;
using LandaTia.WebClient;
using WinSpotMonitor;
using WinSpotMonitor.Interfaces;
using WinSpotMonitor.Model;
using WinSpotMonitor.ViewModels;
using WinSpotMonitor.ViewModels.Interfaces;
using Xunit;
using ConnectionStatus = WinSpotMonitor.ConnectionStatus;

namespace SpotMonitor.Tests
{
    /// <summary>
    /// A live display beneath its WPF window: DivisionManager, RenderVideoViewModel and
    /// CameraVideoViewModel over a MultiVideoDisplay of the stand-in engine.
    /// </summary>
    [Collection("video log")]
    public class DisplayTests : IDisposable
    {
        /// <summary>
        /// Started in the constructor and stopped in Dispose, so every test gets a fresh context.
        /// </summary>
        private readonly OscarContextContainer container = new OscarContextContainer();
        private readonly Surface surface;
        /// <summary>
        /// Serves the context's stream token requests; a test can replace its Answer callback to
        /// change how those requests are answered, as the error test does.
        /// </summary>
        private readonly TokenFactory tokens = new TokenFactory();

        /// <summary>
        /// DisplayControl's part toward DivisionManager, with pages that only hold their panes:
        /// DisplayControl, VideoSurfaceManager and RenderVideoViewModel's drawing are WPF.
        /// </summary>
        private class Surface : IDivisionSurface, IVideoRenderInfo
        {
            /// <summary>
            /// One reactor on the default scheduler, shared by the DvrInfoManager and by every pane
            /// this Surface creates.
            /// </summary>
            private readonly IReactor reactor = new TaskReactor(TaskScheduler.Default);
            private readonly ObservableCollection<ICameraVideoViewModel> cameraVideos = new ObservableCollection<ICameraVideoViewModel>();
            /// <summary>
            /// All panes share these settings, in which both the on-screen display and the camera
            /// name start visible.
            /// </summary>
            private readonly OsdSettingsViewModel osdSettings = new OsdSettingsViewModel(new OsdInfo { OsdVisible = true, CameraNameVisible = true });
            /// <summary>
            /// Shared by every pane; it is built from the reactor, the user name and ApiControls,
            /// with the other arguments null.
            /// </summary>
            public readonly DvrInfoManager DvrInfoManager;

            public Surface(IMultiVideoDisplay display)
            {
                Display = display;
                RenderVideoViewModels = new ObservableCollection<IRenderVideoViewModel>();
                // A read-only view over cameraVideos, so panes enter and leave only through the
                // add and remove methods below.
                CameraVideos = new ReadOnlyObservableCollection<ICameraVideoViewModel>(cameraVideos);
                DvrInfoManager = new DvrInfoManager(null, null, null, reactor, "admin", null, new ApiControls());
            }

            public event EventHandler PreRender;
            public IMultiVideoDisplay Display { get; private set; }
            public ObservableCollection<IRenderVideoViewModel> RenderVideoViewModels { get; private set; }
            public ReadOnlyObservableCollection<ICameraVideoViewModel> CameraVideos { get; private set; }

            /// <summary>
            /// Makes a pane on the shared display, reactor, settings and DvrInfoManager but does
            /// not add it to CameraVideos, so the tests that call this get a loose pane.
            /// </summary>
            public CameraVideoViewModel CreateCameraVideo()
            {
                return new CameraVideoViewModel(Display, new OsdViewModel(), osdSettings, DvrInfoManager, reactor, this);
            }

            public void AddRenderVideoViewModel()
            {
                // Each page is a plain Page that only keeps what it is given.
                RenderVideoViewModels.Add(new Page());
            }

            public void AddCameraVideoViewModel()
            {
                cameraVideos.Add(CreateCameraVideo());
            }

            public void RemoveCameraVideoViewModel(int index)
            {
                // The pane is disposed before it leaves the collection; an index outside the
                // collection throws before anything changes.
                cameraVideos[index].Dispose();
                cameraVideos.RemoveAt(index);
            }

            public void RemoveRenderVideoViewModel(int index)
            {
                // Pages are removed without being disposed.
                RenderVideoViewModels.RemoveAt(index);
            }
        }

        /// <summary>
        /// Keeps the layout, the panes and the visibility it is given; its streaming, rendering and
        /// RemoveAllCameras calls do nothing, and VisualState is always null.
        /// </summary>
        private class Page : IRenderVideoViewModel
        {
            public Page()
            {
                CameraVideos = new ObservableCollection<ICameraVideoViewModel>();
            }

            public event EventHandler<string> CameraPaneRemoved;
            public bool IsVisible { get; set; }
            public List<WinSpotMonitor.VisualState.CameraVideoVisualState> VisualState { get { return null; } }
            public ObservableCollection<ICameraVideoViewModel> CameraVideos { get; private set; }
            public DivisionItemViewModel Division { get; private set; }

            public void Add(ICameraVideoViewModel cameraVideo)
            {
                CameraVideos.Add(cameraVideo);
            }

            public void ChangeDivision(DivisionItemViewModel divisionItemViewModel)
            {
                Division = divisionItemViewModel;
            }

            public void Hide()
            {
                IsVisible = false;
            }

            public void Show()
            {
                IsVisible = true;
            }

            public void Clear()
            {
                CameraVideos.Clear();
            }

            public void RemoveAllCameras()
            {
            }

            public void Render(TimeSpan renderingTime)
            {
            }

            public void StartStreaming(ICameraData camera, StreamName streamName, DvrInfo dvrInfo, int cameraPosition, int fillMode, bool replaceCurrent = false)
            {
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// The token factory has to be in place before Start; the display is then created at 800 by
        /// 600 with D3D surfaces and wrapped in a Surface.
        /// </summary>
        public DisplayTests()
        {
            container.OscarContext.StreamTokenRequesterFactory = tokens;
            container.Start();
            surface = new Surface(new MultiVideoDisplayFactory(container, null, TaskScheduler.Default)
                .Create(new D3DVideoSurfaceFactory(), new VideoPlaybackGroupFactory(), null, 800, 600));
        }

        /// <summary>
        /// Stops the container started by the constructor, after each test.
        /// </summary>
        public void Dispose()
        {
            container.Stop();
        }

        /// <summary>
        /// Builds a recorder on port 8080, reached directly over plain HTTP, that holds only the
        /// VIDEO_LIVE permission, is already marked Valid and lists the given cameras in order.
        /// </summary>
        private static DvrInfo Recorder(params CameraData[] cameras)
        {
            var dvr = new Dvr { HostName = "127.0.0.1", Port = 8080, SecureHttp = false, ClientConnectionType = ConnectionType.Direct };
            dvr.Permissions = new ReadOnlyCollection<string>(new List<string> { "VIDEO_LIVE" });
            return new DvrInfo(dvr) { Status = ConnectionStatus.Valid, ConnectionType = VideoConnectionType.Direct, Cameras = cameras.ToList<ICameraData>() };
        }

        /// <summary>
        /// Each camera gets a LOW and a HIGH named stream whose URLs end in /id/low and /id/high;
        /// for example, Camera("cam2") has a HIGH URL ending in /cam2/high.
        /// </summary>
        private static CameraData Camera(string id, CameraState state = CameraState.InService)
        {
            return new CameraData
            {
                Id = id, Name = "Camera " + id, State = state, Status = CameraStatus.Ok,
                NamedCameraStreams = new List<NamedCameraStream>
                {
                    new NamedCameraStream { LogicalName = "LOW", StreamUrl = "rtsp://127.0.0.1/" + id + "/low" },
                    new NamedCameraStream { LogicalName = "HIGH", StreamUrl = "rtsp://127.0.0.1/" + id + "/high" }
                }
            };
        }

        /// <summary>
        /// Polls for up to five seconds and returns whether or not the condition came true, so the
        /// Assert that follows is what reports a timeout.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            SpinWait.SpinUntil(condition, 5000);
        }

        [Fact]
        public void DivisionsLayThePanesOutAndPageThem()
        {
            // The default layouts must match Constants' division options by name and in order,
            // with these pane counts.
            var layouts = new DivisionsModel().defaultDivisions;
            Assert.Equal(new Constants().DivisionOptions.Select(o => o.Value), layouts.Select(l => l.Name));
            Assert.Equal(new[] { 1, 4, 7, 9, 10, 13, 16, 25, 49 }, layouts.Select(l => l.Division.NumPanes));
            // In layout 13, pane 5 starts at row 1, column 1 and spans two rows and two columns.
            PanePosition big = layouts.Single(l => l.Name == "13").Division.GetPanePosition(5);
            Assert.Equal(new[] { 1, 1, 2, 2 }, new[] { big.Row, big.Column, big.RowSpan, big.ColumnSpan });
            // In the seven by seven layout the last pane, index 48, is the single cell at row 6,
            // column 6, since 48 = 6 × 7 + 6 with rows and columns counted from zero.
            PanePosition last = layouts.Single(l => l.Name == "49").Division.GetPanePosition(48);
            Assert.Equal(new[] { 6, 6, 1, 1 }, new[] { last.Row, last.Column, last.RowSpan, last.ColumnSpan });
            // Indexes 0, 1 and 3 are layouts 1, 4 and 9: the one-pane layout defaults to the HIGH
            // stream and the others to LOW.
            Assert.Equal(new[] { "high", "low", "low" }, new[] { 0, 1, 3 }.Select(i => layouts[i].Division.DefaultStream));

            // The manager starts at layout 4; switching to 7 leaves seven panes, all held by the
            // single page, which records layout 7.
            var divisions = new DivisionManager(null, surface);
            Assert.Equal("4", divisions.CurrentDivisionItemViewModel.Name);
            divisions.ChangeDivision("7");
            Assert.Equal(7, surface.CameraVideos.Count);
            var page = (Page)surface.RenderVideoViewModels.Single();
            Assert.Equal(surface.CameraVideos, page.CameraVideos);
            Assert.Equal("7", page.Division.Name);

            // Maximizing pane 2 switches to the one-pane layout, remembers index 2 and leaves a
            // single pane.
            divisions.MaximizePane(2);
            Assert.Equal("1", divisions.CurrentDivisionItemViewModel.Name);
            Assert.Equal(2, divisions.MaximizedPaneIdx);
            Assert.Single(surface.CameraVideos);

            // An unknown name leaves layout 49 in place with no maximized pane (-1), and the page
            // then holds all 49 panes.
            divisions.ChangeDivision("no such division");
            Assert.Equal("49", divisions.CurrentDivisionItemViewModel.Name);
            Assert.Equal(-1, divisions.MaximizedPaneIdx);
            Assert.Equal(49, page.CameraVideos.Count);
        }

        [Fact]
        public void ACameraStreamsInItsPaneAndShowsItsStatus()
        {
            DvrInfo recorder = Recorder(Camera("cam1"), Camera("cam2"));
            CameraVideoViewModel camera = surface.CreateCameraVideo();
            // The pane streams the second camera's HIGH stream; it is shown and the display is
            // started live before the test waits for MediaPresent.
            camera.StartVideoStreaming(recorder.Cameras[1], StreamName.HIGH_QUALITY, recorder);
            camera.Show();
            surface.Display.StartLive();

            WaitFor(() => camera.GetVideoStatus() == MediaStatus.MediaPresent);
            Assert.Equal(MediaStatus.MediaPresent, camera.GetVideoStatus());
            // The URL comes from cam2's HIGH named stream.
            Assert.Equal("rtsp://127.0.0.1/cam2/high", camera.StreamInfo.RtspUrl.ToString());
            Assert.False(camera.HasError);
            Assert.Equal("Camera cam2", camera.OsdViewModel.CameraName);
            Assert.True(surface.Display.Started);

            // Dropping to LOW_QUALITY switches the pane to cam2's low stream URL.
            camera.DisconnectStreamState(StreamName.LOW_QUALITY);
            Assert.Equal("rtsp://127.0.0.1/cam2/low", camera.StreamInfo.RtspUrl.ToString());

            // The Remove command clears the pane, leaving no video and an Idle status.
            camera.Remove.Execute(null);
            Assert.False(camera.HasVideo);
            Assert.Equal(MediaStatus.Idle, camera.GetVideoStatus());
        }

        [Fact]
        public void PaneErrorsAreShownWithTheirText()
        {
            // Every token request is refused on a worker thread, so a pane that gets as far as
            // asking for a token fails asynchronously.
            tokens.Answer = callback => Task.Run(() => callback(false, null, TimeSpan.Zero));
            // cam1 is a normal camera, cam2 is out of service, and cam3 has only a HIGH stream
            // while the panes ask for LOW.
            DvrInfo recorder = Recorder(Camera("cam1"), Camera("cam2", CameraState.OutOfService), new CameraData
            {
                Id = "cam3", Name = "High only",
                NamedCameraStreams = new List<NamedCameraStream> { new NamedCameraStream { LogicalName = "HIGH", StreamUrl = "rtsp://127.0.0.1/cam3/high" } }
            });
            // Each pane is shown before it starts streaming, one pane per camera in recorder
            // order.
            CameraVideoViewModel[] panes = recorder.Cameras.Select(c =>
            {
                CameraVideoViewModel pane = surface.CreateCameraVideo();
                pane.Show();
                pane.StartVideoStreaming(c, StreamName.LOW_QUALITY, recorder);
                return pane;
            }).ToArray();

            // Only the first pane's error depends on the refused token and is waited for; the
            // other two errors are expected to be set already.
            WaitFor(() => panes[0].HasError);
            Assert.Equal("NotAuthorized", panes[0].ErrorMessage);
            Assert.Equal("OutOfServiceCameraTitle", panes[1].ErrorMessage);
            Assert.Equal("NoStreamAvailableMessage", panes[2].ErrorMessage);

            // Once the recorder is in Error, a new pane for cam4 is expected to get no video.
            recorder.Status = ConnectionStatus.Error;
            CameraVideoViewModel offline = surface.CreateCameraVideo();
            offline.StartVideoStreaming(Camera("cam4"), StreamName.LOW_QUALITY, recorder);
            Assert.False(offline.HasVideo);
        }
    }
}
