/*
 * Exposes one global audio volume setting as a double.
 */
namespace LandaTia.Video.Interfaces
{
	public interface IVolumeControl
	{
		double GlobalAudioVolume { set; get; }
	}
}
