/*
 * Creates audio backchannels either directly to an NVR endpoint or through a cloud session
 * addressed by device and company ids.
 */
using System.Collections.Generic;
using System.Net;

namespace LandaTia.Video.Interfaces
{
    public interface IAudioBackchannelFactory
    {
        /// <summary>
        /// Both overloads take the same camera list, codec and sample rate; only the route differs.
        /// </summary>
        IAudioBackchannel Create(IPEndPoint nvrEndpoint, bool secure, List<string> cameraIds, CodecType codecType, int sampleRate);
        IAudioBackchannel Create(ICloudSession cloudSession, string deviceId, string companyId, List<string> cameraIds, CodecType codecType, int sampleRate);
    }
}
