/*
 * Tracks each known DVR by its unique id and fills in its permissions, video connection type,
 * status and cameras on demand. RetrieveDvrInfoAsync creates an entry through AddDvr if needed and
 * returns the cached DvrInfo unless its status is still Unknown. Otherwise it queries the client
 * manager, the permission retriever, the cloud session and the camera retriever in turn. Status
 * changes reach the handlers added by RegisterStatusChanged through each entry's DvrStatusChanged
 * event. Disconnect resets an entry to Unknown so the next retrieval runs again, and camera
 * lookups search the same map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using WinSpotMonitor.Model;
using WinSpotMonitor.Network;
using WinSpotMonitor.Retrievers.Interfaces;
using WinSpotMonitor.ViewModels.Interfaces;
using System.Threading.Tasks;
using log4net;
using LandaTia.Core.Exec;
using LandaTia.Video.Interfaces;
using LandaTia.WebClient;

namespace WinSpotMonitor
{
    public class DvrInfoManager : DisposableBase, IDvrInfoManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DvrInfoManager));

        /// <summary>
        /// Upper bound, in milliseconds, on the wait for the cloud peer-to-peer attempt; 65000 ms
        /// is 65 seconds.
        /// </summary>
        private const int connectionTimeout = 65000;

        private readonly IDvrClientManager clientManager;
        private readonly ICameraRetriever cameraRetriever;
        private readonly ICloudSession cloudSession;

        /// <summary>
        /// Keyed by Dvr.UniqueId(). Entries come from AddDvr or RegisterStatusChanged, and no
        /// member here removes them.
        /// </summary>
        private readonly Dictionary<string, DvrInfoData> dvrInfoMap;
        /// <summary>
        /// Sync ids handed out by GetDvrSyncId, one per unique id.
        /// </summary>
        private readonly Dictionary<string, uint> syncIdMap;
        private readonly IPermissionRetriever permissionRetriever;
        private readonly IReactor reactor;

        /// <summary>
        /// Next sync id to hand out; because it starts at 1, the first DVR seen gets 1.
        /// </summary>
        private uint nextSyncId;
        private ApiControls apiData;

        public DvrInfoManager(
            IDvrClientManager clientManager, 
            ICameraRetriever cameraRetriever,
            IPermissionRetriever permissionRetriever, 
            IReactor reactor,
            string userName, 
            ICloudSession cloudSession,
            ApiControls apiData)
        {
            this.clientManager = clientManager;
            this.cameraRetriever = cameraRetriever;
            this.permissionRetriever = permissionRetriever;
            this.reactor = reactor;
            this.cloudSession = cloudSession;
            this.apiData = apiData;
            this.dvrInfoMap = new Dictionary<string, DvrInfoData>();
            this.syncIdMap = new Dictionary<string, uint>();
            // While this is empty, retrieval leaves each Dvr's own password untouched.
            this.UnencryptedPassword = string.Empty;
            this.UserName = userName;
            this.nextSyncId = 1;

        }

        public string UserName { get; private set; }

        /// <summary>
        /// Clears the cameras and sets the status back to Unknown for each entry whose Dvr has this
        /// unique id, so the next RetrieveDvrInfoAsync queries again instead of returning cached
        /// info. No status event is raised.
        /// </summary>
        public void Disconnect(string uniqueId)
        {
            // The query runs lazily inside the loop below; the loop changes only the values, not
            // the dictionary, so enumeration stays valid.
            var matchingEntries = this.dvrInfoMap.Where(m => m.Value != null && m.Value.DvrInfo != null &&
                                 m.Value.DvrInfo.Dvr != null && 
                                 m.Value.DvrInfo.Dvr.UniqueId().Equals(uniqueId));

            foreach (var kvp in matchingEntries)
            {
                var dvrInfo = kvp.Value.DvrInfo;
                dvrInfo.Cameras.Clear();

                dvrInfo.Status = ConnectionStatus.Unknown;
            }
        }

        public string UnencryptedPassword { get; set; }

        /// <summary>
        /// Returns the first entry, in dictionary order, whose status is Valid and whose camera
        /// list holds a camera with this id; returns null if there is none.
        /// </summary>
        public DvrInfo GetDvrInfoForCamera(string cameraId)
        {
            foreach (var mapEntry in dvrInfoMap)
            {
                if (mapEntry.Value.DvrInfo.Status != ConnectionStatus.Valid)
                {
                    continue;
                }

                if (mapEntry.Value.DvrInfo.Cameras.Find(
                    delegate(ICameraData c)
                    {
                        return (c.Id == cameraId);
                    })
                    != null)
                {
                    return mapEntry.Value.DvrInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// The same unique id always gives the same sync id: for DVRs A, B and then A again, the
        /// results are 1, 2 and 1.
        /// </summary>
        public uint GetDvrSyncId(Dvr dvr)
        {
            uint syncId;
            if (this.syncIdMap.TryGetValue(dvr.UniqueId(), out syncId))
            {
                return syncId;
            }

            syncId = this.nextSyncId++;
            syncIdMap.Add(dvr.UniqueId(), syncId);
            return syncId;
        }

        /// <summary>
        /// Not forced, so an entry whose status is not Unknown is returned from the cache without a
        /// query.
        /// </summary>
        public Task<DvrInfo> RetrieveDvrInfoAsync(Dvr dvr)
        {
            return RetrieveDvrInfoAsync(dvr, false);
        }

        /// <summary>
        /// Creates the entry when it is missing, so a handler can subscribe before the first
        /// retrieval; null arguments are ignored.
        /// </summary>
        public void RegisterStatusChanged(Dvr dvr, EventHandler<ConnectionStatus> statusChanged)
        {
            if (dvr == null || statusChanged == null)
            {
                return;
            }

            if (!dvrInfoMap.ContainsKey(dvr.UniqueId()))
            {
                dvrInfoMap.Add(dvr.UniqueId(), new DvrInfoData(new DvrInfo(dvr)));
            }

            dvrInfoMap[dvr.UniqueId()].DvrStatusChanged += statusChanged;
        }

        /// <summary>
        /// Null arguments and DVRs without an entry are ignored.
        /// </summary>
        public void UnregisterStatusChanged(Dvr dvr, EventHandler<ConnectionStatus> statusChanged)
        {
            if (dvr == null || statusChanged == null)
            {
                return;
            }

            if (dvrInfoMap.ContainsKey(dvr.UniqueId()))
            {
                dvrInfoMap[dvr.UniqueId()].DvrStatusChanged -= statusChanged;
            }
        }

        /// <summary>
        /// Failures inside the try do not reach the caller: they mark the entry Error, report the
        /// DVR to the client manager and return the same DvrInfo.
        /// </summary>
        private async Task<DvrInfo> RetrieveDvrInfoAsync(Dvr dvr, bool forceRetrieval)
        {
            DvrInfoData data;
            if (!dvrInfoMap.TryGetValue(dvr.UniqueId(), out data))
            {
                AddDvr(dvr);
                // AddDvr keys the entry with a copy holding only DvrId and CloudId, so this lookup
                // relies on that copy and dvr giving the same UniqueId().
                data = dvrInfoMap[dvr.UniqueId()];
            }

            // Unknown means the entry was never retrieved or was reset by Disconnect; any other
            // status is returned as a cached result unless forceRetrieval is set.
            if (!forceRetrieval && data.DvrInfo.Status != ConnectionStatus.Unknown)
            {
                return data.DvrInfo;
            }

            try
            {
                // The manager's password is copied into the Dvr only when both user names are set
                // and equal, so DVRs logged into as other users keep their own passwords.
                if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(UnencryptedPassword) &&
                    !string.IsNullOrEmpty(dvr.UserName) && dvr.UserName.Equals(UserName))
                {
                    dvr.Password = UnencryptedPassword;
                }

                IWebServiceClient client = clientManager.GetWebServiceClient(dvr);
                // This DvrInfo is a separate result; only its Status is copied into the cached
                // entry, through ProcessDvrInfoRetrieval.
                var dvrInfo = await permissionRetriever.RetrieveDvrPermissionsAsync(dvr);
                dvr.ClientConnectionType = client.ConnectionType;
                // Only a direct client's host name is written back to the Dvr.
                if (client.ConnectionType == ConnectionType.Direct)
                {
                    dvr.HostName = client.HostName;
                }

                var videoConnection = GetVideoConnectionType(client.ConnectionType, dvr);
                // The cached type is set before the cloud attempt, so a Relay result stays in
                // place if that attempt fails.
                data.DvrInfo.ConnectionType = videoConnection;

                // Peer-to-peer is tried only for a cloud DVR that came back as Relay with a Valid
                // permission result, a cloud session present and peer-to-peer allowed.
                if (cloudSession != null &&
                   !string.IsNullOrEmpty(dvr.CloudId) &&
                    videoConnection == VideoConnectionType.Relay &&
                    dvrInfo.Status == ConnectionStatus.Valid &&
                    !dvr.ConnectionSettings.DisableP2p) //Last condition - not checking if HasViewLive Permissions, should be determined by call.
                {
                    try
                    {
                        var connectionTypeTask = cloudSession.ConnectToDevice(dvr.CloudId, dvr.CompanyId);

                        // Whichever task finishes first wins; on a timeout the connection task is
                        // left running and its result is ignored.
                        if (await Task.WhenAny(connectionTypeTask, Task.Delay(connectionTimeout)) == connectionTypeTask)
                        {
                            // Result is read only after the task has completed, so a faulted task
                            // throws here into the catch below. Only Peer2Peer replaces the cached
                            // type; any other answer leaves Relay.
                            videoConnection = connectionTypeTask.Result;
                            if (videoConnection == VideoConnectionType.Peer2Peer)
                            {
                                data.DvrInfo.ConnectionType = videoConnection;
                            }
                        }
                        else
                        {
                            Log.Info(string.Format("Failed to determine cloud connection type: Request Timeout after {0} ms.", connectionTimeout));
                        }
                    }
                    catch (Exception x)
                    {
                        // The failure is logged and swallowed, which leaves the type as Relay, and
                        // the Relay checks below then throw.
                        Log.Info(string.Format("Failed to determine cloud connection type: {0}", x.Message));
                    }

                }

                // Either Relay check throws into the outer catch, which marks the entry Error;
                // this first check only gives a more specific message when peer-to-peer is
                // disabled.
                if (data.DvrInfo.ConnectionType == VideoConnectionType.Relay && dvr.ConnectionSettings.DisableP2p)
                {

                    throw new Exception("Relay connection detected and Peer 2 Peer is disabled, connection type is not supported.");
                }

                if (data.DvrInfo.ConnectionType == VideoConnectionType.Relay)
                {
                    throw new Exception("Relay connection detected, connection type is not supported.");
                }

                Log.Info(string.Format("Video connection type: {0}", data.DvrInfo.ConnectionType));
                // Stores the caller's Dvr, which now carries the password, client connection type
                // and host name set above.
                data.DvrInfo.Dvr = dvr;
                ProcessDvrInfoRetrieval(dvrInfo, data);

                // An Error result is reported to the client manager, the same way a thrown failure
                // is.
                if (data.DvrInfo.Status == ConnectionStatus.Error)
                {
                    clientManager.ReportDvrChanged(dvr);
                }

                // Cameras are fetched only for a Valid result with live or search permission, and
                // a null list keeps the previous cameras.
                if (dvrInfo.Status == ConnectionStatus.Valid && (data.DvrInfo.HasViewLivePermission || data.DvrInfo.HasViewSearchPermission))
                {
                    List<ICameraData> cameras = await cameraRetriever.RetrieveCamerasForDvrAsync(dvr);
                    if (cameras != null)
                    {
                        data.DvrInfo.Cameras = cameras;
                    }
                }

                return data.DvrInfo;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Unable to retrieve information for DVR: {0}, {1}", dvr.DisplayName, ex.Message);
                // On failure the event fires only for a forced retrieval and only when the status
                // was not already Error; an unforced failure changes the status without notifying
                // anyone.
                bool isNewStatus = (data.DvrInfo.Status != ConnectionStatus.Error);
                data.DvrInfo.Status = ConnectionStatus.Error;
                if (forceRetrieval && isNewStatus)
                {
                    data.NotifyStatusChanged(reactor, this, data.DvrInfo.Status);
                }
                clientManager.ReportDvrChanged(dvr);
                return data.DvrInfo;
            }
        }

        /// <summary>
        /// Copies the retrieved status and raises DvrStatusChanged only on a change. For example,
        /// cached Unknown with retrieved Valid raises the event with Valid, while Valid followed by
        /// Valid raises nothing.
        /// </summary>
        private void ProcessDvrInfoRetrieval(DvrInfo dvrInfo, DvrInfoData data)
        {
            bool isNewStatus = (data.DvrInfo.Status != dvrInfo.Status);
            data.DvrInfo.Status = dvrInfo.Status;
            if (isNewStatus)
            {
                data.NotifyStatusChanged(reactor, this, data.DvrInfo.Status);
            }
        }

        /// <summary>
        /// Before storing the caller's Dvr, copies into it the connection settings of the apiData
        /// device whose ID equals its CloudId, when such a device exists.
        /// </summary>
        private void AddDvr(Dvr dvr)
        {
            Dvr keyDvr = new Dvr(dvr.DvrId) { CloudId = dvr.CloudId };
            // Skipped when the device list is null or the Dvr has no CloudId, which leaves the
            // Dvr's own settings in place.
            if (this.apiData.Devices.Devices != null && !string.IsNullOrEmpty(dvr.CloudId))
            {
                DeviceDef device = apiData.Devices.Devices.FirstOrDefault(w => w.ID == dvr.CloudId);
                if (device != null)
                {
                    dvr.ConnectionSettings = device.ConnectionSettings;
                }
            }
            this.dvrInfoMap.Add(keyDvr.UniqueId(), new DvrInfoData(new DvrInfo(dvr)));
        }

        /// <summary>
        /// A DVR not from the cloud is always Direct whatever the client type. Cloud types not
        /// listed map to Local.
        /// </summary>
        private static VideoConnectionType GetVideoConnectionType(ConnectionType connType, Dvr dvr)
        {
            if (!dvr.IsFromCloud)
            {
                return VideoConnectionType.Direct;
            }

            switch (connType)
            {
                case ConnectionType.NotConnected:
                    return VideoConnectionType.NotConnected;
                case ConnectionType.Relay:
                    return VideoConnectionType.Relay;
                case ConnectionType.ManualNat:
                    return VideoConnectionType.ManualNat;
            }

            return VideoConnectionType.Local;
        }

        /// <summary>
        /// The endpoint's address string serves as the device id and is matched against each
        /// candidate's resolved IP address.
        /// </summary>
        public IDvrInfo GetDvrInfoForCamera(string cameraId, IPEndPoint localEndPoint)
        {
            return GetDvrInfoForIds(cameraId, localEndPoint.Address.ToString());
        }

        public IDvrInfo GetDvrInfoForCamera(string cameraId, string deviceId)
        {
            return GetDvrInfoForIds(cameraId, deviceId);
        }

        /// <summary>
        /// Collects distinct DVRs, compared by unique id, whose camera list holds this camera;
        /// unlike GetDvrInfoForCamera(string), it does not check status.
        /// </summary>
        private IDvrInfo GetDvrInfoForIds(string cameraId, string deviceId)
        {
            List<IDvrInfo> matchingDvrList = new List<IDvrInfo>();
            foreach (var mapEntry in dvrInfoMap)
            {
                if (mapEntry.Value != null &&
                    mapEntry.Value.DvrInfo != null &&
                    mapEntry.Value.DvrInfo.Cameras.Find(
                        delegate(ICameraData c)
                        {
                            return (c.Id == cameraId);
                        })
                        != null)
                {
                    if (matchingDvrList.Find(delegate(IDvrInfo d) { return d.Dvr.UniqueId() == mapEntry.Value.DvrInfo.Dvr.UniqueId(); }) == null)
                    { 
                        matchingDvrList.Add(mapEntry.Value.DvrInfo);
                    }
                }
            }

            // One match is returned whatever deviceId is. With two or more matches, the first
            // whose resolved IP string or unique id equals deviceId is returned, and null if none
            // does.
            if (matchingDvrList.Count == 1)
            {
                return matchingDvrList[0];
            }
            else if (matchingDvrList.Count > 1)
            {
                foreach (var dvr in matchingDvrList)
                {
                    if (dvr.Dvr != null)
                    {
                        if (dvr.Dvr.ResolvedIpAddress.ToString() == deviceId || dvr.Dvr.UniqueId() == deviceId)
                        {
                            return dvr;
                        }
                    }
                }
            }

            // Only the no-match case is logged; several matches with none fitting deviceId return
            // null without a log entry.
            if (matchingDvrList.Count == 0)
            {
                Log.ErrorFormat("No dvrs with camera id {0} found.", cameraId);
            }
            
            return null;
        }
    }
}
