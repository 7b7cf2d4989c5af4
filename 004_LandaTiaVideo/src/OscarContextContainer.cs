using System;
using System.Threading;
using LandaTia.Core;
using LandaTia.Video.Interfaces;
using LandaTia.Video.Oscar;

namespace LandaTia.Video
{
    public class OscarContextContainer : IOscarContextContainer, IDisposable
    {
        OscarContext oscarContext;
        Thread reactorThread;
        bool started;

        public OscarContextContainer()
        {
            // The context's Run blocks until Stop, so it gets a thread of its own.
            oscarContext = new OscarContext();
            reactorThread = new Thread(oscarContext.Run) { IsBackground = true, Name = "OscarContext" };
        }
        
        public IOscarContext OscarContext
        {
            get { return oscarContext; }
        }

        public IVolumeControl VolumeControl
        {
            get { return oscarContext; }
        }

        public void Start()
        {
            // The flag stops a second Start from reaching Thread.Start, which would throw because
            // a thread can run only once; Stop leaves a fresh thread for the next Start.
            if (!started)
            {
                reactorThread.Start();
                started = true;
            }
        }

        public void Stop()
        {
            if (started)
            {
                // The context has to be stopped before the Join, otherwise the reactor thread
                // would never return and Join would block forever.
                oscarContext.Stop();
                reactorThread.Join();
                reactorThread = new Thread(oscarContext.Run) { IsBackground = true, Name = "OscarContext" };
                started = false;
            }
        }

        public void Dispose()
        {
            // Dispose does not call Stop; stop the container first if it was started.
            if(oscarContext != null)
            {
                oscarContext.Dispose();
                oscarContext = null;
            }
        }
    }
}
