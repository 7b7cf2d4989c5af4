/*
 * Connects a cloud session to devices through native engine objects. A per-device connection state
 * is created once and reused, and a per-device flag says whether ICE peer routing may be tried.
 * Both maps are guarded by locking deviceMap, while the network await happens outside the lock.
 * ReleaseNative disposes every device state and then resets the service client and the client
 * factory.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LandaTia.Core.Network;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    public partial class CloudSession
    {
        public CloudSession(IOscarContext oscarContext, Uri loginUrl, IAuthSession authSession, string sessionId, string stunHost)
        {
            this.oscarContext = (OscarContext)oscarContext;
            this.loginUrl = loginUrl;
            this.authSession = authSession;
            // The same engine cloud object backs both the client factory and the service client.
            var cloud = new EngineCloud(loginUrl, sessionId, stunHost);
            this.clientFactory = new ClientFactory(cloud);
            this.serviceClient = new ServiceClient(cloud);
            this.deviceMap = new Dictionary<string, CloudDeviceState>();
            this.allowIceMap = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Opens (or reuses) the device's connection and tries a peer route to it; without one the
        /// device stays relayed.
        /// </summary>
        public virtual async Task<VideoConnectionType> ConnectToDevice(string deviceId, string companyId)
        {
            CloudDeviceState state;
            bool allowIce;
            lock (deviceMap)
            {
                // The first call for a device creates its state. Later calls reuse it even when
                // they pass a different companyId, so the first companyId stays.
                if (!deviceMap.TryGetValue(deviceId, out state))
                {
                    state = new CloudDeviceState(new DeviceConnection(new EngineDevice(deviceId, companyId)));
                    deviceMap.Add(deviceId, state);
                }
                if (!allowIceMap.TryGetValue(deviceId, out allowIce))
                {
                    // ICE is allowed unless SetAllowIce has stored false for this device.
                    allowIce = true;
                }
            }
            DeviceConnection connection = null;
            // The connection handed out here is disposed when the using block ends, after the peer
            // attempt, while the device state itself is kept.
            state.getDeviceConnection(ref connection);
            using (connection)
            {
                // A true result means a peer route was made; otherwise the device is reported as
                // relayed.
                bool peer = await serviceClient.op_MemberSelection().ConnectPeer(connection.op_MemberSelection(), allowIce);
                return peer ? VideoConnectionType.Peer2Peer : VideoConnectionType.Relay;
            }
        }

        public virtual void SetAllowIce(string deviceId, bool allowIce)
        {
            lock (deviceMap)
            {
                // Stored under the same lock ConnectToDevice reads it under. It takes effect on
                // that device's next connect.
                allowIceMap[deviceId] = allowIce;
            }
        }

        public virtual void AddHttpHeader(string name, string value)
        {
            // Setting through the indexer adds the header or replaces an existing one of the same
            // name.
            serviceClient.op_MemberSelection().Headers[name] = value;
        }

        private void ReleaseNative()
        {
            lock (deviceMap)
            {
                foreach (CloudDeviceState state in deviceMap.Values)
                {
                    state.Dispose();
                }
                // Only the device states are cleared; allowIce choices stay in their map.
                deviceMap.Clear();
            }
            serviceClient.reset();
            clientFactory.reset();
        }
    }
}
