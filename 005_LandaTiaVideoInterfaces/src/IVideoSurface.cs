/*
 * A render surface behind a native pointer that creates and removes video panes and renders,
 * optionally at a given presentation time.
 */
using System;
using System.Windows;

namespace LandaTia.Video.Interfaces
{
	public interface IVideoSurface : IDisposable
	{
		IntPtr Surface { get; }
		TimeSpan MaxRenderDelay { get; set; }

		IVideoPane CreatePane();
		void RemovePane(IVideoPane pane);

		void Initialize();
		void Render();
		void Render(DateTime presentationTime);
		void Resize(Size size);
		void Reset();
	}
}
