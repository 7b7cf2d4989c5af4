/*
 * Lists the three states a video display can be in: hidden, showing, or error.
 */
namespace WinSpotMonitor.Events
{
    public enum VideoDisplayState
    {
        VideoHidden,
        VideoShowing,
        Error
    }
}
