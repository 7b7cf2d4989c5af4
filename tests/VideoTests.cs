/*
 * Drives the video stack as the program assembles it: an OscarContextContainer runs the context,
 * MultiVideoDisplayFactory builds displays on it, and a TokenFactory set on the context answers
 * every stream token request. Each test gets a fresh instance, so a new container and
 * TokenFactory, which Dispose stops and disposes. Tests start streams on panes and follow pane
 * status until it settles, steering the outcome by swapping TokenFactory.Answer. Shares the "video
 * log" collection, so changes to the process-wide log levels never overlap another test.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LandaTia.Core.Network;
using LandaTia.Video;
using LandaTia.Video.Interfaces;
using LandaTia.Video.Oscar;
using Xunit;

namespace SpotMonitor.Tests
{
    /// <summary>
    /// The token requesters that the video context asks: each answer is given by Answer.
    /// </summary>
    internal class TokenFactory : IStreamTokenRequesterFactory, IStreamTokenRequester
    {
        /// <summary>
        /// Each requested camera, as camera@device or camera@endpoint, in the order asked; it is
        /// guarded by a lock since requesters may be created off the test thread.
        /// </summary>
        public readonly List<string> Asked = new List<string>();
        /// <summary>
        /// Default answer: success with the token "token" valid for one minute, given later on a
        /// pool thread. Tests replace it to refuse, throw or hold the callback.
        /// </summary>
        public Action<StreamTokenCallback> Answer = callback => Task.Run(() => callback(true, "token", TimeSpan.FromMinutes(1)));

        public IStreamTokenRequester createRequester(string cameraId, string deviceId)
        {
            lock (Asked)
            {
                Asked.Add(cameraId + "@" + deviceId);
            }
            // The factory is its own requester, so every request goes through whatever Answer
            // holds at that moment.
            return this;
        }

        public IStreamTokenRequester createRequester(string cameraId, IPEndPoint localEndPoint)
        {
            lock (Asked)
            {
                Asked.Add(cameraId + "@" + localEndPoint);
            }
            return this;
        }

        public void RequestStreamToken(StreamTokenCallback callback)
        {
            Answer(callback);
        }
    }

    /// <summary>
    /// The video stack as the program joins it, on the stand-in of the native engine.
    /// </summary>
    [Collection("video log")]
    public class VideoTests : IDisposable
    {
        private readonly OscarContextContainer container = new OscarContextContainer();
        private readonly TokenFactory tokens = new TokenFactory();

        /// <summary>
        /// Log target that keeps each line as "name Level message", the form the logging test
        /// compares.
        /// </summary>
        private class Target : ILogTarget
        {
            public readonly List<string> Lines = new List<string>();

            public void Write(DateTime time, string name, LogLevel level, int id, string message)
            {
                Lines.Add(name + " " + level + " " + message);
            }
        }

        public VideoTests()
        {
            // Set before any display is made, so every token request reaches the recording
            // factory.
            container.OscarContext.StreamTokenRequesterFactory = tokens;
        }

        public void Dispose()
        {
            container.Stop();
            container.Dispose();
        }

        private IMultiVideoDisplay Display(ICloudSession cloudSession = null)
        {
            // Display of 640 by 480 pixels, with no cloud session unless one is passed; its work
            // runs on the default scheduler.
            return new MultiVideoDisplayFactory(container, cloudSession, TaskScheduler.Default)
                .Create(new D3DVideoSurfaceFactory(), new VideoPlaybackGroupFactory(), new DotNetDnsHelper(), 640, 480);
        }

        private static StreamInfo Stream(string camera)
        {
            return new StreamInfo(camera, "HIGH", "127.0.0.1", "rtsp://127.0.0.1/" + camera, 8080, false);
        }

        private static void WaitFor(IVideoPane pane, MediaStatus status)
        {
            // Polls for up to five seconds, then asserts, so a timeout reports the status actually
            // reached.
            SpinWait.SpinUntil(() => pane.VideoStatus == status, 5000);
            Assert.Equal(status, pane.VideoStatus);
        }

        [Fact]
        public void ContainerRunsTheContextUntilStopped()
        {
            container.OscarContext.GpuEnabled = true;
            container.OscarContext.MaxGpuDecoders = 4;
            container.Start();
            // Gives the context time to run before Stop is called from another task, which must
            // return within five seconds; the second Start shows that a stopped container can run
            // again.
            Thread.Sleep(100);
            var stop = Task.Run(() => container.Stop());
            Assert.True(stop.Wait(5000));
            container.Start();
            Assert.True(Task.Run(() => container.Stop()).Wait(5000));
            // Settings made before Start survive both stops.
            Assert.True(container.OscarContext.GpuEnabled);
            Assert.Equal(4, container.OscarContext.MaxGpuDecoders);
            Assert.Empty(container.OscarContext.VideoAdapters);
        }

        [Fact]
        public void APaneStreamsWithTheTokenItAskedForAndReportsItsStatus()
        {
            container.Start();
            IMultiVideoDisplay display = Display();
            // No window has been attached, so the display has no surface yet.
            Assert.Equal(IntPtr.Zero, display.Surface);
            IVideoPane pane = display.CreatePane();
            int statusChanges = 0;
            pane.VideoStatusChanged += (s, e) => Interlocked.Increment(ref statusChanges);
            bool started = false;
            display.StreamingStarted += (s, e) => started = true;

            // Null means the stream was accepted.
            Assert.Null(display.StartStreaming(Stream("cam1"), pane, 1));

            Assert.Equal(new[] { "cam1@127.0.0.1:8080" }, tokens.Asked);
            WaitFor(pane, MediaStatus.MediaPresent);
            Assert.Equal(MediaErrorType.NoError, pane.VideoErrorType);
            // At least two changes, since MediaPresent is reached through at least one earlier
            // status.
            Assert.True(statusChanges >= 2);
            Assert.True(started);

            // With device and company ids the requester is made from the device, recorded as
            // cam2@d1.
            Assert.Null(display.StartStreaming("d1", "c1", Stream("cam2"), display.CreatePane(), 1));
            Assert.Equal("cam2@d1", tokens.Asked[1]);
        }

        [Fact]
        public void PlaybackGroupStartsLiveAndResetsItsPanes()
        {
            IMultiVideoDisplay display = Display();
            IVideoPane pane = display.CreatePane();
            display.StartStreaming(Stream("cam1"), pane, 1);
            WaitFor(pane, MediaStatus.MediaPresent);
            // Counts PlaybackStateChanged events; each Wait consumes one, so StartLive and Reset
            // are awaited separately.
            var changed = new SemaphoreSlim(0);
            display.PlaybackStateChanged += (s, e) => changed.Release();

            display.StartLive();
            Assert.True(changed.Wait(5000));
            Assert.True(display.Started);
            Assert.Equal(PlaybackState.Started, display.PlaybackState);
            // Live playback has no playback time.
            Assert.Null(display.PlaybackTime);

            display.Reset();
            Assert.True(changed.Wait(5000));
            Assert.Equal(PlaybackState.NotStarted, display.PlaybackState);
            Assert.Equal(MediaStatus.Idle, pane.VideoStatus);
            Assert.Null(pane.VideoStreamStats);
        }

        [Fact]
        public void LoggingHandsMessagesAtOrAboveEachLoggersLevelToEveryTarget()
        {
            var target = new Target();
            Logging.AddLogTarget(target);
            // Error for every logger, Info for "stream". Of the writes below, only the net Error
            // and the Info line StartStreaming logs for cam9 pass. After ResetLogLevels the stream
            // Info and net Warning are dropped too, as the expected list shows.
            Logging.SetLogLevel(LogLevel.Error);
            Logging.SetLogLevel("stream", LogLevel.Info);
            try
            {
                Logging.Write("net", LogLevel.Warning, 0, "dropped");
                Logging.Write("net", LogLevel.Error, 0, "kept");
                IMultiVideoDisplay display = Display();
                display.StartStreaming(Stream("cam9"), display.CreatePane(), 1);
                Logging.Write("stream", LogLevel.Debug, 0, "dropped");
                Logging.ResetLogLevels();
                Logging.Write("stream", LogLevel.Info, 0, "dropped");
                Logging.Write("net", LogLevel.Warning, 0, "dropped");
                Assert.Equal(new[] { "net Error kept", "stream Info Connecting camera cam9 stream HIGH" },
                    target.Lines);
            }
            finally
            {
                Logging.ResetLogLevels();
            }
        }

        [Fact]
        public void FailedTokenRequestsAndRemovedPanesEndTheStream()
        {
            IMultiVideoDisplay display = Display();
            // A refused token ends in Error with NotAuthorized.
            tokens.Answer = callback => Task.Run(() => callback(false, null, TimeSpan.Zero));
            IVideoPane refused = display.CreatePane();
            display.StartStreaming(Stream("cam1"), refused, 1);
            WaitFor(refused, MediaStatus.Error);
            Assert.Equal(MediaErrorType.NotAuthorized, refused.VideoErrorType);

            // An Answer that throws puts the pane in Error at once, without any wait.
            tokens.Answer = callback => { throw new InvalidOperationException("no DVR"); };
            IVideoPane failing = display.CreatePane();
            display.StartStreaming(Stream("cam2"), failing, 1);
            Assert.Equal(MediaStatus.Error, failing.VideoStatus);

            StreamTokenCallback late = null;
            // The callback is held so the pane can be removed before its token arrives.
            tokens.Answer = callback => late = callback;
            IVideoPane removed = display.CreatePane();
            bool disconnected = false;
            display.StartStreaming(Stream("cam3"), removed, 1);
            removed.StreamController.Disconnected += (s, e) => disconnected = true;
            display.RemovePane(removed);
            // The late token must not revive the removed pane: the stream disconnects and the pane
            // stays Idle.
            late(true, "token", TimeSpan.FromMinutes(1));
            Assert.True(disconnected);
            Assert.Equal(MediaStatus.Idle, removed.VideoStatus);
            int asked = tokens.Asked.Count;
            // Streaming on the removed pane returns null, yet it asks for no token.
            Assert.Null(display.StartStreaming(Stream("cam3"), removed, 1));
            Assert.Equal(asked, tokens.Asked.Count);
        }
    }
}
