using LandaTia.Video.Interfaces;
using LandaTia.Video.Oscar;

namespace LandaTia.Video
{
	/// <summary>
	/// Factory for use with MEF to create IVideoPlaybackGroup
	/// </summary>
	public class VideoPlaybackGroupFactory : IVideoPlaybackGroupFactory
	{
		public IVideoPlaybackGroup Create(IOscarContext context)
		{
			// A fresh group is created on every call and bound to the context the caller passes
			// in.
			return new VideoPlaybackGroup(context);
		}
	}
}
