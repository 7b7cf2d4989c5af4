/*
 * Event data pairing a camera ID with a video display state; both are set once in the constructor
 * and read-only afterwards.
 */
using System;

namespace WinSpotMonitor.Events
{
    public class VideoDisplayStateEventArgs : EventArgs
    {
        public VideoDisplayStateEventArgs(string cameraId, VideoDisplayState videoDisplayState)
        {
            this.CameraId = cameraId;
            this.VideoDisplayState = videoDisplayState;
        }

        public string CameraId { get; private set; }

        public VideoDisplayState VideoDisplayState { get; private set; }

    }
}
