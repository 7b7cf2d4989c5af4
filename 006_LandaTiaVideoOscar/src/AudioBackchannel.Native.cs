/*
 * Builds the native audio backchannel toward a recorder, reached either directly by endpoint or
 * through the cloud by device and company id. Each constructor creates one token requester adapter
 * per camera id from the context's StreamTokenRequesterFactory. Send only updates bookkeeping, and
 * ReleaseNative tears everything down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    public partial class AudioBackchannel
    {
        public AudioBackchannel(IOscarContext context, IPEndPoint nvrEndpoint, bool secure, List<string> cameraIds, CodecType codecType, int sampleRate)
        {
            // The cast requires the context to be an OscarContext; any other IOscarContext throws
            // InvalidCastException here.
            this.oscarContext = (OscarContext)context;
            this.nativeBackchannel = new NativeBackchannel(new EngineDevice(nvrEndpoint, secure));
            // One adapter per camera, in cameraIds order. An empty list gives no adapters, and
            // duplicate ids give duplicate adapters.
            this.tokenRequesterAdapters = cameraIds.Select(id =>
                new TokenRequesterAdapter(context.StreamTokenRequesterFactory.createRequester(id, nvrEndpoint))).ToList();
        }

        public AudioBackchannel(IOscarContext context, ICloudSession cloudSession, string deviceId, string companyId, List<string> cameraIds, CodecType codecType, int sampleRate)
        {
            this.oscarContext = (OscarContext)context;
            this.nativeBackchannel = new NativeBackchannel(new EngineDevice(deviceId, companyId));
            this.tokenRequesterAdapters = cameraIds.Select(id =>
                new TokenRequesterAdapter(context.StreamTokenRequesterFactory.createRequester(id, deviceId))).ToList();
        }

        public virtual void Send(DateTime timestamp, byte[] data, int offset, int count)
        {
            // Send marks that something was sent and adds count to the native BytesSent total. For
            // example, two calls with count 160 raise it by 320.
            this.sentMetadata = true;
            this.nativeBackchannel.op_MemberSelection().BytesSent += count;
        }

        private void ReleaseNative()
        {
            // Each adapter is disposed before the list is cleared, so a second ReleaseNative finds
            // nothing left to dispose.
            foreach (TokenRequesterAdapter adapter in this.tokenRequesterAdapters)
            {
                adapter.Dispose();
            }
            this.tokenRequesterAdapters.Clear();
            this.nativeBackchannel.reset();
        }
    }
}
