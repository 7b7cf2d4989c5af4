/*
 * Tells whether a camera is in service or out of service.
 */
namespace WinSpotMonitor.Model
{
    public enum CameraState { InService, OutOfService }
}
