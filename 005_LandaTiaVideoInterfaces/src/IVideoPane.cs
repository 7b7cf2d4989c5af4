/*
 * Describes a video pane: its media status and error type, its layout rectangles and viewport, its
 * codec, resolution and stream statistics, and its current image. VideoStatusChanged is its event
 * for status changes.
 */
using System;
using System.Windows;

namespace LandaTia.Video.Interfaces
{
	public enum MediaStatus
	{
		Idle,
		Starting,
		MediaPresent,
		NoMediaPresent,
		Error
	}

	public enum MediaErrorType
	{
		/// <summary>
		/// Numeric values are set explicitly, so each code keeps its number even if members are
		/// reordered.
		/// </summary>
		NoError = 0,
		UnknownError = 1,
		ConnectFailed = 2,
		ConnectionLost = 3,
		SenderError = 4,
		DecodeError = 5,
		NotAuthorized = 6,
		StreamLimitReached = 7,
		UTCMismatch = 8,
		NoStreamData = 9
	}

	public interface IVideoPane : IVideoStream, IDisposable
	{
		FillMode FillMode { get; set; }
		CodecType VideoCodecType { get; }
		Rect RequestedPosition { get; set; }
		Rect Position { get; }
		Rect VideoPosition { get; }
		MediaStatus VideoStatus { get; }
		MediaErrorType VideoErrorType { get; }
		Rect ViewPort { get; set; }
		DateTime? RenderedTimestamp { get; }
		Size? Resolution { get; }
		StreamStats VideoStreamStats { get; }
		event EventHandler VideoStatusChanged;

		void ClearViewPort();

		bool Enabled { get; set; }

		System.Drawing.Image GetCurrentImage();
	}
}
