/*
 * Values for IFisheyeControl.Mode: the original image, panorama views or a PTZ view.
 */
namespace LandaTia.Video.Interfaces
{
	public enum FisheyeMode
	{
		Original,
		Panorama,
		SplitPanorama,
		Ptz
	}
}
