/*
 * Camera status, which is either Ok or Error and nothing else.
 */
namespace WinSpotMonitor.Model
{
    public enum CameraStatus { Ok, Error }
}
