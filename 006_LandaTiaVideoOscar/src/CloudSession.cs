/*
 * Keeps a cloud login session's state: context, login URL, auth session, a client factory, a
 * service client, a per-device state map and a string-to-bool allowIceMap. LoginUrl returns the
 * stored URL. Explicit disposal runs ReleaseNative through DisposeManaged and then disposes the
 * service client and the client factory, while Dispose(false) only runs ReleaseNative.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices ;
using LandaTia.Core.Network;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    public partial class CloudSession : ICloudSession
    {
        private OscarContext oscarContext;
        private Uri loginUrl;
        private IAuthSession authSession;
        private readonly ClientFactory clientFactory;
        private readonly ServiceClient serviceClient;
        private Dictionary<string, CloudDeviceState> deviceMap;
        private Dictionary<string,bool> allowIceMap;
        private void DisposeManaged() {
            this.ReleaseNative();
        }

        public virtual Uri LoginUrl {
            get {
                return loginUrl;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                try {
                    this.DisposeManaged();
                }
                finally {
                    // Nested finally blocks make sure the client factory is still disposed after
                    // the service client, even if ReleaseNative or the service client's Dispose
                    // throws.
                    try {
                    ((IDisposable) this.serviceClient).Dispose();
                    } finally {
                        ((IDisposable) clientFactory).Dispose();
                    }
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
