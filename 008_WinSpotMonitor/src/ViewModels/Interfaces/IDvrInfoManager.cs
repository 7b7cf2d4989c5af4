using System;
using System.Net;
using System.Threading.Tasks;
using WinSpotMonitor.Model;

namespace WinSpotMonitor.ViewModels.Interfaces
{
    /// <summary>
    /// Manages DVR info. Can retrieve info about DVRs, see <see cref="IDvrInfo"/>.
    /// </summary>
    public interface IDvrInfoManager : IDisposable
    {
        /// <summary>
        /// Unencrypted password.
        /// </summary>
        string UnencryptedPassword { get; set; }

        /// <summary>
        /// Retrieves DVR info for the requested DVR asynchronously.
        /// </summary>
        /// <param name="requestedDvr"></param>
        /// <returns>The DVR info requested.</returns>
        Task<DvrInfo> RetrieveDvrInfoAsync(Dvr requestedDvr);

        /// <summary>
        /// Registers a status changed event for DVR. Typically used when DVR isn't known yet.
        /// </summary>
        /// <param name="dvr"></param>
        /// <param name="statusChanged"></param>
        void RegisterStatusChanged(Dvr dvr, EventHandler<ConnectionStatus> statusChanged);

        /// <summary>
        /// Unregisters a status changed event for DVR.
        /// </summary>
        /// <param name="dvr"></param>
        /// <param name="statusChanged"></param>
        void UnregisterStatusChanged(Dvr dvr, EventHandler<ConnectionStatus> statusChanged);

        /// <summary>
        /// Finds the DVR info for a camera by its id alone. The other overloads narrow the search
        /// by local end point or by device id.
        /// </summary>
        DvrInfo GetDvrInfoForCamera(string cameraId);

        /// <summary>
        /// Gets the DVR's sync id.
        /// </summary>
        /// <param name="dvr"></param>
        /// <returns></returns>
        /// <see cref="Dvr.SyncId"/>
        uint GetDvrSyncId(Dvr dvr);

        /// <summary>
        /// Disconnects (stops video) for currently selected cameras.
        /// </summary>
        /// <param name="uniqueId">Camera uniqueId</param>
        void Disconnect(string uniqueId);

        /// <summary>
        /// Looks up the camera by its id together with the DVR's local network end point.
        /// </summary>
        IDvrInfo GetDvrInfoForCamera(string cameraId, IPEndPoint localEndPoint);

        /// <summary>
        /// Looks up the camera by its id together with a device id.
        /// </summary>
        IDvrInfo GetDvrInfoForCamera(string cameraId, string deviceId);
    }
}
