/*
 * Owns one OscarContext and runs its Run loop on a background thread between Start and Stop,
 * handing out that one object as both the context and the volume control.
 */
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
        /// <summary>
        /// Null whenever no Run loop is running; Start and Stop both key off it.
        /// </summary>
        Thread reactorThread;

        public OscarContextContainer()
        {
            oscarContext = new OscarContext();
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
            // The context's Run blocks until Stop, so each Start gives it a thread of its own; a
            // second Start while that thread runs does nothing.
            if (reactorThread == null)
            {
                reactorThread = new Thread(oscarContext.Run) { IsBackground = true, Name = "OscarContext" };
                reactorThread.Start();
            }
        }

        public void Stop()
        {
            if (reactorThread != null)
            {
                // Signalling the context first lets Run return, so the Join below can finish.
                oscarContext.Stop();
                reactorThread.Join();
                // Clearing the field lets a later Start launch a fresh thread.
                reactorThread = null;
            }
        }

        public void Dispose()
        {
            if(oscarContext != null)
            {
                oscarContext.Dispose();
                oscarContext = null;
            }
        }
    }
}
