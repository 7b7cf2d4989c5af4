/*
 * Holds a native backchannel wrapper together with a context, token adapter list and metadata
 * flag, and exposes it as IAudioBackchannel. Sending a whole buffer forwards to the
 * offset-and-count overload. Explicit disposal runs ReleaseNative and then disposes the wrapper,
 * while Dispose(false) only runs ReleaseNative.
 */
using System;
using LandaTia.Video.Interfaces;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace LandaTia.Video.Oscar
{
    public partial class AudioBackchannel : IAudioBackchannel
    {
        private OscarContext oscarContext;
        private readonly NativeBackchannel nativeBackchannel;
        private System.Collections.Generic.List<TokenRequesterAdapter> tokenRequesterAdapters;
        private bool sentMetadata;
        private void DisposeManaged() {
            this.ReleaseNative();
        }
        /// <summary>
        /// Sends the entire array, e.g. a 320-byte buffer becomes offset 0, count 320; a null array
        /// throws when Length is read.
        /// </summary>
        public virtual void Send(DateTime timestamp, byte[] data) {
            this.Send(timestamp, data, 0, data.Length);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing)
            {
                // The finally makes sure the wrapper is disposed even if ReleaseNative throws.
                try
                {
                    this.ReleaseNative();
                }
                finally
                {
                    ((IDisposable)this.nativeBackchannel).Dispose();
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
