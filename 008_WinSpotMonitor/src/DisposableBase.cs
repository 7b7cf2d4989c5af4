/*
 * Base class for the dispose pattern: subclasses override two cleanup hooks, and a flag ensures
 * cleanup runs at most once, whether Dispose or the finalizer triggers it.
 */
using System;

namespace WinSpotMonitor
{
    public class DisposableBase : IDisposable
    {
        #region IDisposable

        bool disposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnDisposeManagedResources() { }

        protected virtual void OnDisposeUnmanagedResources() { }

        private void Dispose(bool disposing)
        {
            if (disposed == false)
            {
                // Managed cleanup runs only from Dispose, because when the finalizer runs, the
                // objects this one references may already have been finalized.
                if (disposing)
                {
                    
                    OnDisposeManagedResources();
                }

                OnDisposeUnmanagedResources();
                disposed = true;
            }
        }

        ~DisposableBase()
        {
            Dispose(false);
        }
        #endregion
    }
}
