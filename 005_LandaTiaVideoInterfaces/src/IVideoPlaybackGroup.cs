/*
 * An IVideoPlayer over added stream controllers, one of which can be set as the index.
 */
using System;

namespace LandaTia.Video.Interfaces
{
	public interface IVideoPlaybackGroup : IVideoPlayer, IDisposable
	{
		void Add(IStreamController streamController);

		void SetIndexStreamController(IStreamController streamController);
	}
}
