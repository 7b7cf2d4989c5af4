using LandaTia.Video.Interfaces;

namespace LandaTia.Video
{
	/// <summary>
	/// Exports an IVideoPlaybackGroup
	/// </summary>
	public interface IVideoPlaybackGroupFactory
	{
		/// <summary>
		/// The group is bound to the context passed in.
		/// </summary>
		IVideoPlaybackGroup Create(IOscarContext context);
	}
}
