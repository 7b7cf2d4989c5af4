using System;
using LandaTia.Video.Oscar;

namespace LandaTia.Video
{
	/// <summary>
	/// Use with MEF to provide IVideoSurfaces
	/// </summary>
	public class D3DVideoSurfaceFactory : IVideoSurfaceFactory
	{
	    public TimeSpan MaxRenderDelay { set; get; }

        /// <summary>
		/// Creates a surface to render video on an image
		/// </summary>
		/// <param name="context"></param>
		/// <param name="viewWidth"></param>
		/// <param name="viewHeight"></param>		
		/// <returns></returns>
        public LandaTia.Video.Interfaces.IVideoSurface Create(LandaTia.Video.Interfaces.IOscarContext context, int viewWidth, int viewHeight)
		{
			// MaxRenderDelay is copied onto each surface when it is created, so changing it later
			// does not affect surfaces that already exist.
			return new D3dVideoSurface(context, viewWidth, viewHeight){MaxRenderDelay = MaxRenderDelay};
		}
	}
}
