using System;
using System.Net;
using System.Collections.Generic;
using LandaTia.Video.Interfaces;
using LandaTia.Video.Oscar;
using LandaTia.Core;

namespace LandaTia.Video
{
    /// <summary>
    /// Factory for use with MEF to create IAudioBackchannels
    /// </summary>
    public class AudioBackchannelFactory : IAudioBackchannelFactory
    {
        /// <summary>
        /// The one context is shared by every backchannel this factory creates; the factory neither
        /// starts nor disposes it.
        /// </summary>
        readonly IOscarContext oscarContext;
        public AudioBackchannelFactory(IOscarContext context)
        {
            oscarContext = context;
        }

        /// <summary>
        /// Creates an IAudioBackchannel for use with an NVR
        /// </summary>
        /// <param name="nvrEndpoint">The IPEndPoint of the NVR</param>
        /// <param name="secure">True will use HTTPS, false uses HTTP</param>
        /// <param name="cameraIds">List of cameraid's</param>
        /// <returns>IAudioBackchannel</returns>
        public IAudioBackchannel Create(IPEndPoint nvrEndpoint, bool secure, List<string> cameraIds, CodecType codecType, int sampleRate)
        {
            // Direct path: the recorder is reached at nvrEndpoint, with HTTPS when secure is true
            // and HTTP otherwise.
            return new AudioBackchannel(oscarContext, nvrEndpoint, secure, cameraIds, codecType, sampleRate);
        }

        /// <summary>
        /// Creates an IAudioBackchannel for use with a cloud connected device
        /// </summary>
        /// <param name="cloudSession"></param>
        /// <param name="deviceId"></param>
        /// <param name="companyId"></param>
        /// <param name="cameraIds"></param>
        /// <param name="codecType"></param>
        /// <param name="sampleRate"></param>
        /// <returns></returns>
        public IAudioBackchannel Create(ICloudSession cloudSession, string deviceId, string companyId, List<string> cameraIds, CodecType codecType, int sampleRate)
        {
            // Cloud path: the same shared context is used, but requests go through cloudSession to
            // deviceId under companyId instead of to an endpoint.
            return new AudioBackchannel(oscarContext, cloudSession, deviceId, companyId, cameraIds, codecType, sampleRate);
        }
    }

	/// <summary>
	/// Use with MEF to provide IVideoSurfaces
	/// </summary>
	public class D3DVideoSurfaceFactory : IVideoSurfaceFactory
	{
	    public TimeSpan MaxRenderDelay { set; get; }

        /// <summary>
		/// Creates a surface to render video on an image
		/// </summary>
		/// <param name="context"></param>
		/// <param name="viewWidth"></param>
		/// <param name="viewHeight"></param>		
		/// <returns></returns>
        public IVideoSurface Create(IOscarContext context, int viewWidth, int viewHeight)
		{
			// MaxRenderDelay is copied onto each surface when it is created, so changing it later
			// does not affect surfaces that already exist.
			return new D3dVideoSurface(context, viewWidth, viewHeight){MaxRenderDelay = MaxRenderDelay};
		}
	}
}
