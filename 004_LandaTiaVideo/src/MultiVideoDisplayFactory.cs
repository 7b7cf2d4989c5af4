using System.Threading.Tasks;
using LandaTia.Core.Network;
using LandaTia.Video.Interfaces;
using LandaTia.Video.Oscar;

namespace LandaTia.Video
{ 
    /// <summary>
    ///     Factory for use with MEF to create a IMultiVideoDisplay
    /// </summary>
    public class MultiVideoDisplayFactory : IMultiVideoDisplayFactory
    {
        /// <summary>
        /// These three are captured once and shared by every display this factory creates.
        /// </summary>
        readonly ICloudSession cloudSession;
        readonly IOscarContextContainer oscarContextContainer;
        /// <summary>
        /// Displays use this scheduler to marshal work from worker threads back to the UI thread,
        /// so it should belong to the UI thread.
        /// </summary>
        readonly TaskScheduler taskScheduler;

        /// <summary>
        ///     Constructor for use with MEF
        /// </summary>
        /// <param name="oscarContextContainer">OSCAR Context Factory</param>
        /// <param name="cloudSession">Cloud Session</param>
        /// <param name="taskScheduler">Task scheduler for marshalling from a worker thread to UI thread</param>
        public MultiVideoDisplayFactory(IOscarContextContainer oscarContextContainer, ICloudSession cloudSession, TaskScheduler taskScheduler)
        {
            this.oscarContextContainer = oscarContextContainer;
            this.cloudSession = cloudSession;
            this.taskScheduler = taskScheduler;
        }

        /// <summary>
        /// Creates a an instance of a IMultiVideoDisplay that can display multiple video streams
        /// and exports that IMultiVideoDisplay.
        /// </summary>
        /// <param name="surfaceFactory"></param>
        /// <param name="playbackGroupFactory"></param>
        /// <param name="dnsHelper"></param>
        /// <param name="viewWidth"></param>
        /// <param name="viewHeight"></param>
        /// <returns></returns>
        public IMultiVideoDisplay Create(IVideoSurfaceFactory surfaceFactory, IVideoPlaybackGroupFactory playbackGroupFactory, IDnsHelper dnsHelper, int viewWidth, int viewHeight)
        {
            // dnsHelper is accepted only to satisfy the interface and is not passed on to the
            // display.
            return new MultiVideoDisplay(oscarContextContainer, surfaceFactory, playbackGroupFactory,
                                         viewWidth, viewHeight, cloudSession, taskScheduler);
        }
    }
}
