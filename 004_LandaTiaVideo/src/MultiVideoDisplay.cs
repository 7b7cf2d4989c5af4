/*
 * Wraps one video surface and one playback group, both built from the same context, and keeps the
 * list of panes cut from that surface, passing playback commands straight to the group. A pane is
 * streamed either from a DVR endpoint parsed from the stream info or through the cloud session,
 * and its stream controller then joins the group. StreamingStarted is raised on the caller's
 * thread, while the group's state changes are re-raised through the supplied task scheduler. Only
 * panes obtained from CreatePane can be streamed, and Dispose releases the panes and the surface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video
{
    /// <summary>
    /// Container class for a Video Surface, Playback Group, and a Cloud Session.
    /// Also contains panes created from the surface.
    /// The panes are responsible for setting up a video source for the surface
    /// </summary>
    public class MultiVideoDisplay : IMultiVideoDisplay, IDisposable
    {
        private readonly ICloudSession cloudSession;
        private readonly IVideoPlaybackGroup playbackGroup;
        private readonly IVideoSurface surface;
        /// <summary>
        /// Holds panes created by CreatePane and not yet removed; both StartStreaming overloads
        /// ignore any pane missing from this list.
        /// </summary>
        private readonly List<IVideoPane> videoPanes;
        /// <summary>
        /// Used only to raise PlaybackStateChanged; StreamingStarted does not go through it.
        /// </summary>
        private readonly TaskScheduler taskScheduler;

        /// <summary>
        /// Set on the first Dispose call so later calls do nothing.
        /// </summary>
        private bool disposed;

        public MultiVideoDisplay(IOscarContextContainer oscarContextContainer, IVideoSurfaceFactory surfaceFactory, IVideoPlaybackGroupFactory playbackGroupFactory, int viewWidth, int viewHeight, ICloudSession cloudSession, TaskScheduler taskScheduler)
        {
            this.cloudSession = cloudSession;
            this.taskScheduler = taskScheduler;
            this.surface = surfaceFactory.Create(oscarContextContainer.OscarContext, viewWidth, viewHeight);
            this.playbackGroup = playbackGroupFactory.Create(oscarContextContainer.OscarContext);
            // Group state changes reach subscribers only through this handler, which re-raises
            // them on the task scheduler.
            this.playbackGroup.PlaybackStateChanged += OnPlaybackStateChanged;
            this.videoPanes = new List<IVideoPane>();
        }

        public event EventHandler StreamingStarted;
        public event EventHandler PlaybackStateChanged;

        public IntPtr Surface
        {
            get
            {
                // The native handle is created lazily on first read: a zero handle triggers
                // Initialize and a second read, and whatever that second read returns is passed
                // back, even if it is still zero.
                var hwnd = this.surface.Surface;
                if (hwnd == IntPtr.Zero)
                {
                    this.surface.Initialize();
                    hwnd = this.surface.Surface;
                }
                return hwnd;
            }
        }

        public bool Paused
        {
            get { return this.playbackGroup.Paused; }
        }
        public PlaybackState PlaybackState
        {
            get { return this.playbackGroup.State; }
        }
        public DateTime? PlaybackTime
        {
            get { return this.playbackGroup.PlaybackTime; }
        }
        public double Speed
        {
            get { return this.playbackGroup.Speed; }
            set { this.playbackGroup.Speed = value; }
        }
        public bool Started
        {
            get { return this.playbackGroup.Started; }
        }

        public IVideoPane CreatePane()
        {
            var videoPane = this.surface.CreatePane();
            this.videoPanes.Add(videoPane);
            return videoPane;
        }

        public void Pause()
        {
            this.playbackGroup.SetPaused(true);
        }

        public void Play()
        {
            this.playbackGroup.SetPaused(false);
        }

        public void RemovePane(IVideoPane videoPane)
        {
            this.videoPanes.Remove(videoPane);
            this.surface.RemovePane(videoPane);
        }

        public void Reset()
        {
            // Only panes whose VideoStreamStats is non-null are disconnected before the group
            // itself is reset.
            foreach (var videoPane in this.videoPanes)
            {
                if (videoPane.VideoStreamStats != null)
                {
                    videoPane.Disconnect();
                }
            }
            this.playbackGroup.Reset();
        }

        public void Resize(Size size)
        {
            this.surface.Resize(size);
        }

        public void Render()
        {
            this.surface.Render();
        }

        public void Render(DateTime presentationTime)
        {
            this.surface.Render(presentationTime);
        }

        public void SetSelected(IVideoPane videoPane)
        {
            // A null pane passes null, which clears the group's index stream controller.
            this.playbackGroup.SetIndexStreamController(videoPane != null ? videoPane.StreamController : null);
        }

        public void Start(Action<bool> startCompleteAction, DateTime startTime, bool skipToNext)
        {
            this.playbackGroup.Start(startCompleteAction, startTime, skipToNext);
        }

        public void StartLive()
        {
            this.playbackGroup.StartLive();
        }

        public void Step(Action<bool> stepCompleteAction, Direction stepDirection)
        {
            this.playbackGroup.Step(stepCompleteAction, stepDirection);
        }

        public string StartStreaming(StreamInfo streamInfo, IVideoPane videoPane, uint syncId)
        {
            // A pane unknown to this display returns null, the same value as success, so callers
            // cannot tell the two apart from the result.
            if (!this.videoPanes.Contains(videoPane))
            {
                return null;
            }
            try
            {
                IPAddress ipAddress;
                // TryParse leaves ipAddress null on failure, so an address such as "dvr-host"
                // connects nothing and still returns null.
                IPAddress.TryParse(streamInfo.DvrIpAddress, out ipAddress);
                if (ipAddress != null)
                {
                    var endpoint = new IPEndPoint(ipAddress, streamInfo.Port);
                    videoPane.Connect(endpoint, streamInfo.Secure, streamInfo.Id, streamInfo.StreamName, streamInfo.RtspUrl, syncId);
                    this.playbackGroup.Add(videoPane.StreamController);
                    // Checked after the controller is added, so the event fires once for every
                    // stream added while the group is not yet started; three panes added before
                    // Start give three events.
                    if (!this.playbackGroup.Started)
                    {
                        NotifyStreamingStarted();
                    }
                }
            }
            catch(Exception e)
            {
                // Failures come back as the exception message instead of being thrown; null means
                // success or nothing to do.
                return e.Message;
            }
            return null;
        }

        public string StartStreaming(string cloudDeviceId, string companyId, StreamInfo streamInfo, IVideoPane videoPane, uint syncId)
        {
            if (!this.videoPanes.Contains(videoPane))
            {
                return null;
            }
            try
            {
                // The cloud path needs no endpoint parsing; the shared cloud session and device
                // and company ids identify the source.
                videoPane.Connect(this.cloudSession, cloudDeviceId, companyId, streamInfo.Id, streamInfo.StreamName, streamInfo.RtspUrl, syncId);
                AddToPlaybackGroup(videoPane);
            }
            catch(Exception e)
            {
                return e.Message;
            }
            return null;
        }

        private void AddToPlaybackGroup(IVideoPane videoPane)
        {
            // A null pane adds nothing and raises no event.
            if (videoPane != null)
            {
                this.playbackGroup.Add(videoPane.StreamController);
                if (!this.playbackGroup.Started)
                {
                    this.NotifyStreamingStarted();
                }
            }
        }

        private void OnPlaybackStateChanged(object sender, EventArgs eventArgs)
        {
            // Copied to a local so the null check and the call use the same delegate even if
            // subscribers change in between.
            var handler = this.PlaybackStateChanged;
            if (handler != null)
            {
                MarshalCall(() => handler(this, eventArgs));
            }
        }

        private void MarshalCall(Action action)
        {
            // The handler runs as a task on the given scheduler, so the raising thread does not
            // wait for subscribers to finish.
            var task = new Task(action);
            task.Start(this.taskScheduler);
        }

        private void NotifyStreamingStarted()
        {
            var handler = this.StreamingStarted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #region IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            // Cleanup has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Panes and the surface are disposed only on an explicit Dispose. The finalizer
                    // path leaves them alone, because other managed objects may already have been
                    // finalized.
                    this.videoPanes.ForEach(pane => pane.Dispose());
                    this.videoPanes.Clear();
                    this.surface.Dispose();
                }
                // Set on both paths, so a later explicit Dispose after finalization, or a second
                // Dispose, does no further work.
                this.disposed = true;
            }
        }

        ~MultiVideoDisplay()
        {
            // Passes false so only the flag is set and no other managed objects are touched.
            this.Dispose(false);
        }

        #endregion
    }
}
