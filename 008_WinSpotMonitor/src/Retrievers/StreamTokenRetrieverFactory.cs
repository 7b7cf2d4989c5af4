/*
 * Builds a StreamTokenRetriever for a camera once it finds which recorder owns that camera. The
 * three createRequester overloads differ only in how they look up the recorder through
 * dvrInfoManager: by camera id alone, by camera id with a device id, or by camera id with a local
 * endpoint. Each overload passes the shared client manager, scheduler and time provider to the new
 * retriever. Each returns null and logs a warning when no recorder info is found, or when the
 * lookup or the construction throws, so callers must handle null.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using log4net;
using LandaTia.Core;
using LandaTia.Video.Interfaces;
using WinSpotMonitor.Network;
using WinSpotMonitor.Network.Interfaces;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor.Retrievers
{
    public class StreamTokenRetrieverFactory : IStreamTokenRequesterFactory
    {
        #region Static Member Variables

        private static readonly ILog Log = LogManager.GetLogger(typeof(StreamTokenRetrieverFactory));

        #endregion


        private readonly IDvrClientManager clientManager;
        private readonly IDvrInfoManager dvrInfoManager;
        private readonly TaskScheduler taskScheduler;
        private readonly ITimeProvider timeProvider;


        /// <summary>
        /// The constructor only stores its dependencies. Every requester made later shares these
        /// same instances.
        /// </summary>
        public StreamTokenRetrieverFactory(IDvrInfoManager dvrInfoManager, IDvrClientManager clientManager,TaskScheduler taskScheduler, ITimeProvider timeProvider)
        {
            this.clientManager = clientManager;
            this.dvrInfoManager = dvrInfoManager;
            this.taskScheduler = taskScheduler;
            this.timeProvider = timeProvider;
        }


        public IStreamTokenRequester createRequester(string cameraId)
        {
            try
            {
                // The lookup uses only the camera id, so which recorder is chosen when several
                // have a camera with that id is up to dvrInfoManager.
                var dvrInfo = dvrInfoManager.GetDvrInfoForCamera(cameraId);
                if (dvrInfo == null)
                {
                    Log.WarnFormat("No DvrInfo for camera {0}, can't make stream token requester", cameraId);
                    return null;
                }
                // Each call builds a new retriever, but tokens live in that class's static cache.
                // Requesters for the same recorder and camera therefore reuse one another's
                // tokens.
                return new StreamTokenRetriever(clientManager, dvrInfo.Dvr, cameraId, taskScheduler, timeProvider);
            }
            catch (Exception ex)
            {
                // The exception is formatted whole into the message, not passed as the log
                // exception argument.
                Log.WarnFormat("Failed to create stream token requester for camera {0}: {1}", cameraId, ex);
            }
            return null;
        }

        public IStreamTokenRequester createRequester(string cameraId, string deviceId)
        {
            try
            {
                // The device id narrows the lookup. The warning below still names only the camera
                // id.
                var dvrInfo = dvrInfoManager.GetDvrInfoForCamera(cameraId, deviceId);
                if (dvrInfo == null)
                {
                    Log.WarnFormat("No DvrInfo for camera {0}, can't make stream token requester", cameraId);
                    return null;
                }
                return new StreamTokenRetriever(clientManager, dvrInfo.Dvr, cameraId, taskScheduler, timeProvider);
            }
            catch (Exception ex)
            {
                Log.WarnFormat("Failed to create stream token requester for camera {0}: {1}", cameraId, ex);
            }
            return null;
        }

        public IStreamTokenRequester createRequester(string cameraId, IPEndPoint localEndPoint)
        {
            try
            {
                // The local endpoint narrows the lookup. Failure handling is the same as in the
                // other overloads.
                var dvrInfo = dvrInfoManager.GetDvrInfoForCamera(cameraId, localEndPoint);
                if (dvrInfo == null)
                {
                    Log.WarnFormat("No DvrInfo for camera {0}, can't make stream token requester", cameraId);
                    return null;
                }
                return new StreamTokenRetriever(clientManager, dvrInfo.Dvr, cameraId, taskScheduler, timeProvider);
            }
            catch (Exception ex)
            {
                Log.WarnFormat("Failed to create stream token requester for camera {0}: {1}", cameraId, ex);
            }
            return null;
        }
    }
}
