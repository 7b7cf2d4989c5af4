/*
 * Serves as the abstract base for a video stream backed by a native engine stream. The constructor
 * builds a status callback adapter, the native stream that reports through it, and a display bound
 * to that stream, in that order. Each Connect overload builds a stream token requester and an
 * engine device, then a shared private Connect replaces the stream controller and asks the native
 * stream to connect through the controller's stub. Audio state is cached and pushed to the native
 * stream only when it changes. Disposal resets the native stream, then disposes the display before
 * the stream holder.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    public abstract class VideoStream : IVideoStream
    {
        private EventHandler videoStatusChanged;

        public virtual event EventHandler VideoStatusChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.videoStatusChanged = (EventHandler)Delegate.Combine(this.videoStatusChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.videoStatusChanged = (EventHandler)Delegate.Remove(this.videoStatusChanged, value);
            }
        }

        protected OscarContext oscarContext;

        protected readonly NativeVideoDisplay videoDisplay;

        protected readonly NativeVideoStream nativeStream;

        protected OspStreamController streamController;

        protected bool audioEnabled;

        protected VideoStatusDelegateAdapter videoStatusChangedDelegateAdapter;

        protected VideoStream(OscarContext oscarContext)
        {
            this.oscarContext = oscarContext;
            // The adapter has to exist before the native stream, because the stream is built with
            // it and reports status changes through it to onVideoStatusChanged.
            this.videoStatusChangedDelegateAdapter = new VideoStatusDelegateAdapter(onVideoStatusChanged);
            this.nativeStream = new NativeVideoStream(this.videoStatusChangedDelegateAdapter);
            // The display is built from the native engine stream, so it can only be created after
            // that stream exists.
            this.videoDisplay = new NativeVideoDisplay(this.nativeStream.op_MemberSelection());
        }

        internal EngineStream NativeStream
        {
            get { return this.nativeStream.op_MemberSelection(); }
        }

        /// <summary>
        /// Connects straight to the recorder; the stream token is asked for by camera and endpoint.
        /// </summary>
        public virtual void Connect(System.Net.IPEndPoint nvrEndPoint, bool secure, string cameraId, string streamName, Uri rtspUrl, uint syncId)
        {
            // The requester is keyed by camera and recorder endpoint, and the secure flag goes
            // into the engine device, not into the requester.
            this.Connect(this.oscarContext.StreamTokenRequesterFactory.createRequester(cameraId, nvrEndPoint),
                new EngineDevice(nvrEndPoint, secure), cameraId, streamName, rtspUrl);
        }

        /// <summary>
        /// Connects through the cloud session; the stream token is asked for by camera and device.
        /// </summary>
        public virtual void Connect(ICloudSession cloudSession, string deviceId, string companyId, string cameraId, string streamName, Uri rtspUrl, uint syncId)
        {
            // Here the requester is keyed by camera and device, and the device carries the device
            // and company identifiers.
            this.Connect(this.oscarContext.StreamTokenRequesterFactory.createRequester(cameraId, deviceId),
                new EngineDevice(deviceId, companyId), cameraId, streamName, rtspUrl);
        }

        private void Connect(IStreamTokenRequester requester, EngineDevice device, string cameraId, string streamName, Uri rtspUrl)
        {
            // Any earlier controller is disposed before a new one replaces it, so reconnecting
            // never leaves two controllers bound to the same native stream; on the first call the
            // field is null and this is skipped.
            if (this.streamController != null)
            {
                this.streamController.Dispose();
            }
            // The controller is built on the same native stream and requester, and its
            // RequesterStub is what the native connect below uses to get stream tokens.
            this.streamController = new OspStreamController(this.oscarContext, this.nativeStream, requester);
            Logging.Write("stream", LogLevel.Info, 0, string.Format("Connecting camera {0} stream {1}", cameraId, streamName));
            this.nativeStream.op_MemberSelection().Connect(this.streamController.RequesterStub, device, cameraId, streamName, rtspUrl);
        }

        public virtual void Disconnect()
        {
            this.nativeStream.op_MemberSelection().Disconnect();
        }

        public virtual void SwitchLiveStream(Uri rtspUrl)
        {
            this.nativeStream.op_MemberSelection().SwitchLiveStream(rtspUrl);
        }

        public abstract IFisheyeControl EnableFisheye();

        public abstract void DisableFisheye();

        private void CriticalDispose()
        {
            this.CriticalDisposeCore();
        }

        private void CriticalDisposeCore()
        {
            this.nativeStream.reset();
        }

        public virtual IStreamController StreamController
        {
            get
            {
                // Returns null until the first Connect has created a controller.
                return (this.streamController);
            }
        }

        public virtual unsafe bool AudioEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (this.audioEnabled); }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // The native call is made only when the value changes: the field starts false, so
                // setting false first does nothing natively, and setting true twice calls native
                // once.
                if (value != audioEnabled)
                {
                    this.audioEnabled = value;
                    NativeMethods.SetNativeVideoStreamEnabled(this.nativeStream.op_MemberSelection(), value);
                    // Keeps this object reachable until the native call above returns, so the
                    // native stream it owns cannot be reclaimed while that call runs.
                    GC.KeepAlive(this);
                }
            }
        }

        protected virtual void raise_VideoStatusChanged(Object sender, EventArgs e)
        {
            // Copying the delegate to a local guards against a concurrent unsubscribe between the
            // null check and the call.
            var evt = this.videoStatusChanged;
            if (evt != null)
            {
                evt(sender, e);
            }
        }

        private void onVideoStatusChanged()
        {
            // The status callback carries no data, so subscribers get this stream as sender and
            // empty arguments.
            this.raise_VideoStatusChanged(this, EventArgs.Empty);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            // Nested finally blocks give a fixed order that holds even when a step throws: reset,
            // then the display, which was built from the stream, and last the stream holder.
            if (disposing)
            {
                try
                {
                    this.CriticalDispose();
                }
                finally
                {
                    try
                    {
                        this.videoDisplay.Dispose();
                    }
                    finally
                    {
                        this.nativeStream.Dispose();
                    }
                }
            }
            else
            {
                this.CriticalDisposeCore();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The explicit dispose has already released the native objects, so the finalizer is
            // skipped.
            GC.SuppressFinalize(this);
        }
    }
}
