/*
 * Lists video and audio codecs; audio values start at 101.
 */
namespace LandaTia.Video.Interfaces
{
    public enum CodecType
    {
        UnknownCodec = 0,
        Mjpeg,
        Mpeg4,
        H264,
        G711 = 101,
        G726,
        AAC,
        PCM_S16LE
    }
}
