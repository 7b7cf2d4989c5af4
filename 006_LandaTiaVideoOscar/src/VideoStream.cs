using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using OE = LandaTia.Core;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    /// <summary>
    /// Base wrapper over a native stream and its display. Subclasses supply fisheye control, and
    /// Dispose releases both native objects.
    /// </summary>
    public abstract class VideoStream : IVideoStream
    {
        private EventHandler videoStatusChanged;

        public virtual event EventHandler VideoStatusChanged
        {
            // Synchronized locks this instance, so concurrent subscribe and unsubscribe calls
            // cannot overwrite each other's combined delegate.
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
                // A native call is made only when the value changes. Setting the current value
                // again does nothing.
                if (value != audioEnabled)
                {
                    this.audioEnabled = value;
                    NativeMethods.SetNativeVideoStreamEnabled(this.nativeStream.op_MemberSelection(), value);
                    // This keeps the instance reachable until the native call has returned, so it
                    // cannot be collected while its native pointer is in use.
                    GC.KeepAlive(this);
                }
            }
        }

        protected virtual void raise_VideoStatusChanged(Object value0, EventArgs value1)
        {
            // Reading the field into a local first means an unsubscribe between the null check and
            // the call cannot leave it null.
            var evt = this.videoStatusChanged;
            if (evt != null)
            {
                evt(value0, value1);
            }
        }

        private void onVideoStatusChanged()
        {
            this.raise_VideoStatusChanged(this, EventArgs.Empty);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            // The native stream is reset first. The display and then the stream are disposed in
            // nested finally blocks, so each release still runs if an earlier step throws.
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
                // The finalization path only resets the native stream. It does not touch the other
                // managed wrappers.
                this.CriticalDisposeCore();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
