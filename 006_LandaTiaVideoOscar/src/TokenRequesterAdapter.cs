/*
 * Pairs a requester stub handle with a managed IStreamTokenRequester. handleTokenRequest asks the
 * requester for a stream token and passes handleRequestComplete as the completion callback.
 * Disposal resets the stub if it is non-null and drops the requester reference, then on the
 * explicit path disposes the stub wrapper.
 */
using System;
using System.Runtime.InteropServices;
using LandaTia.Video.Interfaces;
using System.Runtime.ExceptionServices;

namespace LandaTia.Video.Oscar
{
    internal partial class TokenRequesterAdapter : IDisposable
    {
        private IStreamTokenRequester requester;
        private readonly RequesterStubHandle requesterStub;
        public void handleTokenRequest() {
            requester.RequestStreamToken(handleRequestComplete);
        }

        private void DisposeManaged() {
            this.ReleaseNative();
        }

        private void ReleaseNative() {
            if (requesterStub.isNotNull())
            {
                requesterStub.reset();
            }
            // With the reference cleared, a later handleTokenRequest throws NullReferenceException
            // instead of reaching the old requester.
            requester = null;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try {
                    this.DisposeManaged();
                }
                finally
                {
                    ((IDisposable)this.requesterStub).Dispose();
                }
            }
            else
            {
                this.ReleaseNative();
            }
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
