/*
 * Owns the device connection and async handle used while connecting to a cloud device, plus a task
 * completion source for the resulting connection type. Shutdown does nothing here; Dispose
 * releases the connection and then the async handle.
 */
using System;
using System.Threading.Tasks;
using LandaTia.Video.Interfaces;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace LandaTia.Video.Oscar
{
    public class CloudDeviceConnectHelper : IDisposable
    {
        private readonly AsyncHandle asyncHandle;
        private ConnectDoneDelegateAdapter connectDoneDelegateAdapter;
        private OscarContext context;
        private readonly DeviceConnection connection;
        private TaskCompletionSource<VideoConnectionType> taskCompletionSource;
        public void Shutdown() {
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                // The finally makes sure the async handle is disposed even if disposing the
                // connection throws.
                try
                {
                    ((IDisposable)this.connection).Dispose();
                }
                finally
                {
                    ((IDisposable)this.asyncHandle).Dispose();
                }
            }
        }

        /// <summary>
        /// Finalization is suppressed because Dispose(false) does nothing in this class.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
