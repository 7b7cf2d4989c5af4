/*
 * Holds the per-DVR state shared with the rest of the app: the Dvr, its camera list, its video
 * connection type and its connection status. It also answers permission checks by looking up fixed
 * tokens in the DVR's permission list.
 */
using System;
using System.Collections.Generic;
using LandaTia.Video;
using LandaTia.Video.Interfaces;
using LandaTia.WebClient;
using WinSpotMonitor.Model;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor
{
    public class DvrInfo : IDvrInfo
    {
        const string VideoLiveToken = "VIDEO_LIVE";    
        const string VideoSearchToken = "VIDEO_SEARCH";
        const string SetupToken = "SETUP";


        public DvrInfo() : this(null)
        {
        }

        /// <summary>
        /// A new instance starts NotConnected and Unknown with an empty camera list, and the Dvr
        /// may be null.
        /// </summary>
        public DvrInfo(Dvr dvr)
        {
            Dvr = dvr;
            ConnectionType = VideoConnectionType.NotConnected;
            Status = ConnectionStatus.Unknown;
            Cameras = new List<ICameraData>();
        }
   
        public List<ICameraData> Cameras { get; set; }

        public LandaTia.Video.Interfaces.VideoConnectionType ConnectionType { get; set; }

        public Dvr Dvr { get; set; }

        public ConnectionStatus Status { get; set; }

        /// <summary>
        /// Each permission check returns false when Dvr is null; otherwise it looks for its token
        /// in Dvr.Permissions.
        /// </summary>
        public bool HasSetupPermission => this.Dvr != null && this.Dvr.Permissions.Contains(SetupToken);

        public bool HasViewLivePermission => this.Dvr != null && this.Dvr.Permissions.Contains(VideoLiveToken);

        public bool HasViewSearchPermission => this.Dvr != null && this.Dvr.Permissions.Contains(VideoSearchToken);

        /// <summary>
        /// Null when no Dvr is set.
        /// </summary>
        public string CompanyId => this.Dvr?.CompanyId;
    }
}
