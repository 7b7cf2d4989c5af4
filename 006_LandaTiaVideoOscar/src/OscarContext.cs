/*
 * Wraps a native context and exposes it as IOscarContext. Run and Stop pass the native pointer to
 * Module1.RunNativeContext and Module1.ResetNativeContext. The properties store the token
 * requester factory, downscale filter type and max anisotropy, or list video adapters through
 * getAdapterList. Every disposal path resets the native context, and the explicit path then also
 * disposes the wrapper.
 */
using LandaTia.Video.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace LandaTia.Video.Oscar
{
    public partial class OscarContext : IOscarContext, IVolumeControl
    {
        private IStreamTokenRequesterFactory tokenRequesterFactory;
        private readonly NativeContext nativeContext;
        private TextureFilterType textureFilterType;
        private int maxAnisotropy;
        private void DisposeManaged() {
            this.ReleaseNative();
        }

        /// <summary>
        /// Resetting the native context is the only cleanup done here; both dispose paths rely on
        /// it, and on the explicit path it runs before the wrapper itself is disposed.
        /// </summary>
        private void ReleaseNative() {
            nativeContext.reset();
        }

        public virtual unsafe void Run() {
            // GC.KeepAlive keeps this object reachable until the native call returns, so it cannot
            // be collected while the call is still running.
            Module1.RunNativeContext(this.nativeContext.op_MemberSelection());
            GC.KeepAlive(this);
        }

        public virtual unsafe void Stop() {
            Module1.ResetNativeContext(this.nativeContext.op_MemberSelection());
            GC.KeepAlive(this);
        }

        public virtual IStreamTokenRequesterFactory StreamTokenRequesterFactory { get { return tokenRequesterFactory; }
            set { tokenRequesterFactory = value; } }

        public virtual List<string> VideoAdapters {
            get {
                // The list is built by getAdapterList on each read and is not cached in a field.
                return this.getAdapterList();
            }
        }

        public virtual TextureFilterType DownscaleFilterType { get { return textureFilterType; } set { textureFilterType = value; } }

        public virtual int MaxAnisotropy { get { return maxAnisotropy; } set { maxAnisotropy = value; } }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeManaged();
                }
                finally
                {
                    ((IDisposable)this.nativeContext).Dispose();
                }
            }
            else
            {
                this.ReleaseNative();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
