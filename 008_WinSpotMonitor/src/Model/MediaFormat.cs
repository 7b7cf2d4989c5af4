using System.Windows;
using LandaTia.Video.Interfaces;

namespace WinSpotMonitor.Model
{
    /// <summary>
    /// The codec and resolution of the video a pane is playing.
    /// </summary>
    public class MediaFormat
    {
        public MediaFormat(CodecType videoCodec, Size? resolution)
        {
            VideoCodec = videoCodec;
            Resolution = resolution;
        }

        public CodecType VideoCodec { get; private set; }

        public Size? Resolution { get; private set; }
    }
}
