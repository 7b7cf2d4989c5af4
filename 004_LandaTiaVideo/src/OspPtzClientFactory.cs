using System;
using System.Net;
using LandaTia.Video.Interfaces;
using LandaTia.Video.Oscar;

namespace LandaTia.Video
{
    /// <summary>
    ///     Factory for use with MEF to create IPtzClients
    /// </summary>
    public class OspPtzClientFactory : IPtzClientFactory
    {
        /// <summary>
        /// All clients share this context and session; the factory does not own them.
        /// </summary>
        private readonly IOscarContext oscarContext;
        private readonly ICloudSession cloudSession;

        /// <summary>
        /// Constructor for use with MEF
        /// </summary>
        /// <param name="oscarContext">IOscarContext</param>
        /// <param name="cloudSession"></param>
        public OspPtzClientFactory(IOscarContext oscarContext, ICloudSession cloudSession)
        {
            this.oscarContext = oscarContext;
            this.cloudSession = cloudSession;
        }

        /// <summary>
        /// Creates an IPtzClient using a direct local connection, by specifying the NVR's IPEndPoint
        /// </summary>
        /// <param name="nvrAddr">IPEndPoint of the NVR to connect to</param>
        /// <param name="secure">True to connect over HTTPS, false to connect using HTTP</param>
        /// <param name="cameraId">Camera Id to use with this client, alias is channel</param>
        /// <returns>IPtzClient</returns>
        public IPtzClient CreateDirectClient(IPEndPoint nvrAddr, bool secure, string cameraId)
        {
            // Talks straight to the recorder at nvrAddr, over HTTPS when secure is true and HTTP
            // otherwise; cloudSession is not used.
            return new OspPtzClient(oscarContext, nvrAddr, secure, cameraId);
        }

        /// <summary>
        /// Creates an IPtzClient using the cloud to proxy requests
        /// </summary>
        /// <param name="deviceId">String representation of the device's id</param>
        /// <param name="companyId">CompanyId this device is associated with</param>
        /// <param name="cameraId">CameraId to use with this client, alias is channel</param>
        /// <returns>IPtzClient</returns>
        public IPtzClient CreateCloudClient(string deviceId, string companyId, string cameraId)
        {
            // Requests are proxied through the shared cloud session, which must be connected for
            // the client to work; no endpoint or scheme is involved.
            return new OspPtzClient(oscarContext, cloudSession, deviceId, companyId, cameraId);
        }
    }
}
