/*
 * Holds one device connection for a cloud device and hands out connections built from it.
 * getDeviceConnection stores a new DeviceConnection in the caller's ref slot. reset forwards to
 * the held connection, Close does nothing, and only explicit disposal disposes the held
 * connection.
 */
using LandaTia.Video.Interfaces;
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace LandaTia.Video.Oscar
{
    public class CloudDeviceState : IDisposable
    {
        private readonly DeviceConnection deviceConn;

        public CloudDeviceState(DeviceConnection deviceConn)
        {
            this.deviceConn = deviceConn;
        }

        public void getDeviceConnection(ref DeviceConnection e) {
            var cleanupFlags = 0u;
            // A new DeviceConnection built from the held one is handed out, not the held instance
            // itself.
            var copy = new DeviceConnection(deviceConn);
            var assigned = false;
            try {
                cleanupFlags = 1u;
                e = copy;
                assigned = true;
            }
            finally
            {
                if (!assigned)
                {
                    if ((cleanupFlags & 1u) != 0u) {
                        cleanupFlags &= ~1u;
                        ((IDisposable)e).Dispose();
                    }
                }
            }
        }

        public void reset() {
            // Acts on the held connection, so later calls to getDeviceConnection build from the
            // reset connection.
            deviceConn.reset();
        }

        public void Close() {
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing){
            if (disposing) {
                ((IDisposable)this.deviceConn).Dispose();
            }
        }

        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
