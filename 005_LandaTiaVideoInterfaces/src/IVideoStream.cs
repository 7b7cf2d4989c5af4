/*
 * A disposable stream that connects to a camera either through an NVR endpoint or through a cloud
 * session. It can switch the live RTSP URL, toggle audio and turn fisheye control on or off.
 */
using System.Net;

namespace LandaTia.Video.Interfaces
{
	public interface IVideoStream : System.IDisposable
	{
		IStreamController StreamController { get; }
		bool AudioEnabled { set; get; }
		void Connect(IPEndPoint nvrEndPoint, bool secure, string cameraId, string streamName, System.Uri rtspUrl, uint syncId);
		void Connect(ICloudSession cloudSession, string deviceId, string companyId, string cameraId, string streamName, System.Uri rtspUrl, uint syncId);
		void Disconnect();
		void SwitchLiveStream(System.Uri rtspUrl);
		IFisheyeControl EnableFisheye();
		void DisableFisheye();
	}
}
