/*
 * Camera stream kinds: three quality levels, continuous and event recording, motion detection, and
 * automatic quality.
 */
namespace WinSpotMonitor.Model
{
    public enum StreamName
    {
        LOW_QUALITY,
        MEDIUM_QUALITY,
        HIGH_QUALITY,
        CONTINUOUS_RECORDING,
        EVENT_RECORDING,
        MOTION_DETECT,
        AUTO_QUALITY
    }
}
