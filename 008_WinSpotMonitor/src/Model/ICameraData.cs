using System.Collections.Generic;

namespace WinSpotMonitor.Model
{
    /// <summary>
    /// A single camera on a DVR together with the streams it offers.
    /// </summary>
    public interface ICameraData
    {
        CameraState State { get; set; }
        CameraStatus Status { get; set; }
        string Id { get; set; }
        string Name { get; set; }
        string IpAddress { get; set; }

        /// <summary>
        /// A camera can offer several named streams; GetStream picks one of them by StreamName.
        /// </summary>
        List<NamedCameraStream> NamedCameraStreams { get; set; }

        /// <summary>
        /// Gets the stream name for the recorded stream for the stream type
        /// </summary>
        /// <param name="streamName"></param>
        /// <returns></returns>
        string GetRecordedStreamName(StreamName streamName);

        /// <summary>
        /// Returns the NamedCameraStream that matches the requested stream name
        /// </summary>
        /// <param name="requestedStreamName"></param>
        /// <returns></returns>
        NamedCameraStream GetStream(StreamName requestedStreamName);
    }
}
