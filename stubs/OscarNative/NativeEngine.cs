// Stand-in for the native video engine under LandaTia.Video.Oscar (006). In the product that is
// the native half of a mixed C++/CLI assembly: decoding, Direct3D rendering, cloud peer
// connections, PTZ and the audio back channel. A renderer and device layer is not rebuilt here;
// this plain stand-in lets 006's managed code run. It decodes and draws nothing (a surface's
// pointer stays zero) and has no peer-to-peer transport, but toward the managed side it does what
// the engine does: a stream's connect asks for its stream token through the requester stub and
// reports its status from the answer, the player reports its state changes, and a cloud device
// connection completes reporting that no peer route was made. Compiled into 006.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    /// <summary>
    /// An owning native pointer; op_MemberSelection is its operator->.
    /// </summary>
    public class NativeHandle<T> : IDisposable where T : class
    {
        private T target;

        public NativeHandle(T target)
        {
            this.target = target;
        }

        public T op_MemberSelection()
        {
            return target;
        }

        public bool isNotNull()
        {
            return target != null;
        }

        public void reset()
        {
            target = null;
        }

        public void Dispose()
        {
            target = null;
        }
    }

    public class NativeContext : NativeHandle<EngineContext>
    {
        public NativeContext() : base(new EngineContext()) { }
    }

    public class NativeSurface : NativeHandle<EngineSurface>
    {
        public NativeSurface(int width, int height) : base(new EngineSurface(width, height)) { }
    }

    public class NativeVideoStream : NativeHandle<EngineStream>
    {
        public NativeVideoStream(VideoStatusDelegateAdapter statusChanged) : base(new EngineStream(statusChanged)) { }
    }

    public class NativeVideoDisplay : NativeHandle<EngineStream>
    {
        public NativeVideoDisplay(EngineStream stream) : base(stream) { }
    }

    public class NativeStreamController : NativeHandle<EngineStream>
    {
        public NativeStreamController(EngineStream stream) : base(stream) { }
    }

    public class NativePlayer : NativeHandle<EnginePlayer>
    {
        public NativePlayer(VideoStatusDelegateAdapter stateChanged) : base(new EnginePlayer(stateChanged)) { }
    }

    public class RequesterStubHandle : NativeHandle<TokenRequesterStub>
    {
        public RequesterStubHandle(Action request) : base(new TokenRequesterStub(request)) { }
    }

    public class NativeBackchannel : NativeHandle<EngineDevice>
    {
        public NativeBackchannel(EngineDevice device) : base(device) { }
    }

    public class NativePtzClient : NativeHandle<EngineDevice>
    {
        public NativePtzClient(EngineDevice device) : base(device) { }
    }

    public class ClientFactory : NativeHandle<EngineCloud>
    {
        public ClientFactory(EngineCloud cloud) : base(cloud) { }
    }

    public class ServiceClient : NativeHandle<EngineCloud>
    {
        public ServiceClient(EngineCloud cloud) : base(cloud) { }
    }

    public class DeviceConnection : NativeHandle<EngineDevice>
    {
        public DeviceConnection(EngineDevice device) : base(device) { }

        public DeviceConnection(DeviceConnection other) : base(other.op_MemberSelection()) { }
    }

    /// <summary>
    /// Managed callbacks the engine calls back into.
    /// </summary>
    public class VideoStatusDelegateAdapter
    {
        private readonly Action callback;

        public VideoStatusDelegateAdapter(Action callback)
        {
            this.callback = callback;
        }

        public void Invoke()
        {
            callback();
        }
    }

    public class NativeOperationDelegateAdapter
    {
        private readonly Action<bool> callback;

        public NativeOperationDelegateAdapter(Action<bool> callback)
        {
            this.callback = callback;
        }

        public void Invoke(bool success)
        {
            callback(success);
        }
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// Nothing is drawn, so there is never a Direct3D surface.
        /// </summary>
        internal static long GetD3dSurface(EngineSurface surface)
        {
            return 0;
        }

        /// <summary>
        /// No Direct3D resources were made, so there are none to release.
        /// </summary>
        internal static void ReleaseD3dSurfaceResources(EngineSurface surface)
        {
        }

        internal static void SetNativeVideoStreamEnabled(EngineStream stream, bool audioEnabled)
        {
            stream.AudioEnabled = audioEnabled;
        }
    }

    /// <summary>
    /// The two entry points of the native glue that OscarContext calls: the engine's loop runs
    /// until the context is reset, and can run again after that.
    /// </summary>
    internal partial class Module1
    {
        internal static void RunNativeContext(EngineContext context)
        {
            context.Stopped.Wait();
            context.Stopped.Reset();
        }

        internal static void ResetNativeContext(EngineContext context)
        {
            context.Stopped.Set();
        }
    }

    public class EngineContext
    {
        public readonly ManualResetEventSlim Stopped = new ManualResetEventSlim();
        public bool GpuEnabled;
        public int MaxGpuDecoders;
        public int GpuAdapterId;
        public double Volume = 1.0;

        /// <summary>
        /// No sound device and no video adapter.
        /// </summary>
        public bool AudioAvailable
        {
            get { return false; }
        }

        public List<string> Adapters
        {
            get { return new List<string>(); }
        }
    }

    public class EngineSurface
    {
        public Size Size;

        public EngineSurface(int width, int height)
        {
            Size = new Size(width, height);
        }

        public void Render(DateTime presentationTime)
        {
        }
    }

    /// <summary>
    /// A pane's stream. Without a decoder no frame is ever rendered.
    /// </summary>
    public class EngineStream
    {
        private readonly VideoStatusDelegateAdapter statusChanged;
        private int connection;

        public EngineStream(VideoStatusDelegateAdapter statusChanged)
        {
            this.statusChanged = statusChanged;
        }

        public event Action Disconnected;

        public MediaStatus Status { get; private set; }
        public MediaErrorType Error { get; private set; }
        public string CameraId { get; private set; }
        public string StreamName { get; private set; }
        public Uri RtspUrl { get; private set; }
        public EngineDevice Device { get; private set; }
        public bool AudioEnabled;
        public Rect Position;
        public Rect ViewPort = Rect.Empty;
        public FillMode FillMode;
        public bool Enabled = true;

        public void Connect(TokenRequesterStub requester, EngineDevice device, string cameraId, string streamName, Uri rtspUrl)
        {
            int current = Interlocked.Increment(ref connection);
            Device = device;
            CameraId = cameraId;
            StreamName = streamName;
            RtspUrl = rtspUrl;
            SetStatus(MediaStatus.Starting, MediaErrorType.NoError);
            requester.Request((success, token, expiry) =>
            {
                if (current == connection)
                {
                    SetStatus(success ? MediaStatus.MediaPresent : MediaStatus.Error,
                        success ? MediaErrorType.NoError : MediaErrorType.NotAuthorized);
                }
            });
        }

        public void SwitchLiveStream(Uri rtspUrl)
        {
            RtspUrl = rtspUrl;
        }

        public void Disconnect()
        {
            Interlocked.Increment(ref connection);
            SetStatus(MediaStatus.Idle, MediaErrorType.NoError);
            Action handler = Disconnected;
            if (handler != null)
            {
                handler();
            }
        }

        private void SetStatus(MediaStatus status, MediaErrorType error)
        {
            Status = status;
            Error = error;
            statusChanged.Invoke();
        }
    }

    /// <summary>
    /// The engine's side of a token request: it asks the managed requester and waits for the
    /// answer. A request that throws is answered as failed.
    /// </summary>
    public class TokenRequesterStub
    {
        private readonly Action request;
        private Action<bool, string, TimeSpan> pending;

        public TokenRequesterStub(Action request)
        {
            this.request = request;
        }

        public void Request(Action<bool, string, TimeSpan> complete)
        {
            pending = complete;
            try
            {
                request();
            }
            catch (Exception)
            {
                Complete(false, null, TimeSpan.Zero);
            }
        }

        public void Complete(bool success, string token, TimeSpan expiry)
        {
            Action<bool, string, TimeSpan> complete = Interlocked.Exchange(ref pending, null);
            if (complete != null)
            {
                complete(success, token, expiry);
            }
        }
    }

    public class EnginePlayer
    {
        private readonly VideoStatusDelegateAdapter stateChanged;
        public readonly List<EngineStream> Streams = new List<EngineStream>();
        public EngineStream IndexStream;
        public double Speed = 1.0;
        public bool Paused;
        public bool IsLive;
        public DateTime? Time;

        public EnginePlayer(VideoStatusDelegateAdapter stateChanged)
        {
            this.stateChanged = stateChanged;
        }

        public PlaybackState State { get; private set; }

        public void StartLive()
        {
            IsLive = true;
            Paused = false;
            Time = null;
            SetState(PlaybackState.Started);
        }

        public void Start(DateTime startTime, NativeOperationDelegateAdapter complete)
        {
            IsLive = false;
            Time = startTime;
            SetState(PlaybackState.Seeking);
            SetState(PlaybackState.Started);
            complete.Invoke(true);
        }

        /// <summary>
        /// A step moves a paused recorded playback by one frame at 30 frames a second.
        /// </summary>
        public void Step(Direction direction, NativeOperationDelegateAdapter complete)
        {
            bool canStep = State == PlaybackState.Started && Paused && !IsLive;
            if (canStep)
            {
                Time = Time.Value.AddSeconds(direction == Direction.Forwards ? 1.0 / 30 : -1.0 / 30);
            }
            complete.Invoke(canStep);
        }

        public void Reset()
        {
            Streams.Clear();
            IndexStream = null;
            IsLive = false;
            Paused = false;
            Time = null;
            SetState(PlaybackState.NotStarted);
        }

        private void SetState(PlaybackState state)
        {
            if (State != state)
            {
                State = state;
                stateChanged.Invoke();
            }
        }
    }

    /// <summary>
    /// A recorder reached directly or through a cloud device connection.
    /// </summary>
    public class EngineDevice
    {
        public readonly string DeviceId;
        public readonly string CompanyId;
        public readonly System.Net.IPEndPoint EndPoint;
        public readonly bool Secure;
        public string BearerToken;
        public long BytesSent;

        public EngineDevice(System.Net.IPEndPoint endPoint, bool secure)
        {
            EndPoint = endPoint;
            Secure = secure;
        }

        public EngineDevice(string deviceId, string companyId)
        {
            DeviceId = deviceId;
            CompanyId = companyId;
        }
    }

    /// <summary>
    /// The cloud client: it would open a peer connection to a device through the STUN host, and
    /// has no such transport here.
    /// </summary>
    public class EngineCloud
    {
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
        public readonly Uri LoginUrl;
        public readonly string SessionId;
        public readonly string StunHost;

        public EngineCloud(Uri loginUrl, string sessionId, string stunHost)
        {
            LoginUrl = loginUrl;
            SessionId = sessionId;
            StunHost = stunHost;
        }

        public Task<bool> ConnectPeer(EngineDevice device, bool allowIce)
        {
            return Task.FromResult(false);
        }
    }
}
