/*
 * A video stream whose frames are read as Bitmaps, with a timestamp and an isNew flag.
 */
using System;
using System.Drawing;

namespace LandaTia.Video.Interfaces
{
	public interface IUserDisplay : IVideoStream, IDisposable
	{
		Bitmap GetFrame(out bool isNew, out DateTime timestamp);
	}
}
