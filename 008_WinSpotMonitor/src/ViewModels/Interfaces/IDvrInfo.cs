using System.Collections.Generic;
using LandaTia.Video.Interfaces;
using WinSpotMonitor.Model;

namespace WinSpotMonitor.ViewModels.Interfaces
{
    /// <summary>
    /// Information about a DVR.
    /// </summary>
    public interface IDvrInfo
    {
        /// <summary>
        /// The actual cameras of the DVR.
        /// </summary>
        List<ICameraData> Cameras { get; set; }

        /// <summary>
        /// What type of connection is used to connect to this DVR.
        /// </summary>
        VideoConnectionType ConnectionType { get; set; }

        /// <summary>
        /// The DVR.
        /// </summary>
        Dvr Dvr { get; set; }

        /// <summary>
        /// The connection status of the DVR.
        /// </summary>
        ConnectionStatus Status { get; set; }

        /// <summary>
        /// If false, any method that uses ICameraVideoViewModel will fail with an exception. If true, it will be fine.
        /// </summary>
        bool HasViewLivePermission { get; }

        /// <summary>
        /// Company the DVR belongs to; used to select the cloud client for that company.
        /// </summary>
        string CompanyId { get; }
    }
}
