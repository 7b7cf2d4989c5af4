/*
 * Creates PTZ clients for one camera, either directly through an NVR endpoint or through the cloud
 * by device and company.
 */
using System.Net;

namespace LandaTia.Video.Interfaces
{
    public interface IPtzClientFactory
    {
        IPtzClient CreateDirectClient(IPEndPoint nvrAddr, bool secure, string cameraId);
        IPtzClient CreateCloudClient(string deviceId, string companyId, string cameraId);
    }
}
