/*
 * Mounting for IFisheyeControl.MountType, matching SetCeilingPanoramaParams or
 * SetWallPanoramaParams.
 */
namespace LandaTia.Video.Interfaces
{
	public enum FisheyeMountType
	{
		Ceiling,
		Wall
	}
}
