using System.Net;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    public partial class OspPtzClient
    {
        public OspPtzClient(IOscarContext context, IPEndPoint nvrAddr, bool secure, string cameraId)
        {
            oscarContext = (OscarContext)context;
            nativeClient = new NativePtzClient(new EngineDevice(nvrAddr, secure));
        }

        public OspPtzClient(IOscarContext context, ICloudSession cloudSession, string deviceId, string companyId, string cameraId)
        {
            oscarContext = (OscarContext)context;
            nativeClient = new NativePtzClient(new EngineDevice(deviceId, companyId));
        }

        /// <summary>
        /// The engine opens its PTZ channel lazily; there is nothing to open in advance.
        /// </summary>
        public virtual void StartConnect()
        {
        }

        public virtual void SetBearerToken(string token)
        {
            nativeClient.op_MemberSelection().BearerToken = token;
        }

        /// <summary>
        /// Commands go to the camera through the engine, which is a stand-in here: nothing moves.
        /// </summary>
        public virtual void PanTiltZoom(double? pan, double? tilt, double? zoom, bool? excludeSequence)
        {
        }

        private void ReleaseNative()
        {
            nativeClient.reset();
        }
    }
}
