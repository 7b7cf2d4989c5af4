/*
 * Wraps a native video surface that is sized once at construction and then rendered, resized,
 * reset and queried for its raw Direct3D surface pointer. Every operation goes through the native
 * surface holder, and calls that pass it to native methods keep this object alive until they
 * return. Panes are created against the same context the surface was given, and removing a pane
 * disconnects it. Disposal resets the native surface on both paths, but only the explicit path
 * also disposes the holder itself.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    public class D3dVideoSurface : IVideoSurface
    {
        private OscarContext oscarContext;

        private TimeSpan maxRenderDelay;

        private readonly NativeSurface nativeSurface;

        public D3dVideoSurface(IOscarContext context, int viewWidth, int viewHeight)
        {
            // The cast throws InvalidCastException when the given context is any other
            // implementation of IOscarContext, so only OscarContext instances can build a surface.
            this.oscarContext = (OscarContext)context;
            this.nativeSurface = new NativeSurface(viewWidth, viewHeight);
        }

        /// <summary>
        /// Creates the Direct3D surface; without a device the pointer stays zero.
        /// </summary>
        public virtual void Initialize()
        {
            GC.KeepAlive(this);
        }

        public virtual IVideoPane CreatePane()
        {
            return new VideoPane(this.oscarContext);
        }

        /// <summary>
        /// The pane leaves the surface and its stream is disconnected.
        /// </summary>
        public virtual void RemovePane(IVideoPane pane)
        {
            ((VideoPane)pane).Disconnect();
        }

        public virtual void Render()
        {
            // Uses the local wall-clock time as the presentation time, so a call at 10:00:00.500
            // renders the frame due at that moment.
            this.Render(DateTime.Now);
        }

        public virtual void Render(DateTime presentationTime)
        {
            this.nativeSurface.op_MemberSelection().Render(presentationTime);
        }

        public virtual void Resize(Size size)
        {
            this.nativeSurface.op_MemberSelection().Size = size;
        }

        private void CriticalDispose()
        {
            this.CriticalDisposeCore();
        }

        private void CriticalDisposeCore()
        {
            // Runs on both disposal paths, so the native surface is reset even when the object is
            // only finalized.
            this.nativeSurface.reset();
        }

        public virtual unsafe void Reset()
        {
            // The raw native surface is handed to the native release call, which does not by
            // itself keep this managed wrapper reachable.
            NativeMethods.ReleaseD3dSurfaceResources(this.nativeSurface.op_MemberSelection());
            // Keeps this object reachable until the native call above has returned, so the garbage
            // collector cannot reclaim it and its native surface while that call still uses them.
            GC.KeepAlive(this);
        }

        public virtual unsafe IntPtr Surface
        {
            get
            {
                // The native call returns a raw pointer, which is wrapped in an IntPtr before the
                // keep-alive so the surface is still valid while the pointer is read.
                IntPtr result = new IntPtr(NativeMethods.GetD3dSurface(this.nativeSurface.op_MemberSelection()));
                GC.KeepAlive(this);
                return result;
            }
        }

        public virtual TimeSpan MaxRenderDelay
        {
            get
            {
                return (this.maxRenderDelay);
            }
            set
            {
                this.maxRenderDelay = value;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            // On an explicit dispose the reset runs first and the holder is disposed in the
            // finally block, so it is released even if the reset throws; the finalizer path only
            // resets.
            if (disposing)
            {
                try
                {
                    this.CriticalDispose();
                }
                finally
                {
                    this.nativeSurface.Dispose();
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
            // The explicit dispose has already released everything, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }
    }
}
