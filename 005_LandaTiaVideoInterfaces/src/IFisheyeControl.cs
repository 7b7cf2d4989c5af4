using System;
using System.Windows;

namespace LandaTia.Video.Interfaces
{
    /// <summary>
    /// Specifies the projection mode determining the appearance of distortion in images from a
    /// fisheye lens.
    /// </summary>
    public enum FisheyeProjection
    {
        /// <summary>
        /// Equidistant projection.
        /// </summary>
        Equidistant,
        /// <summary>
        /// Stereographic projection. (conformal projection)
        /// </summary>
        Stereographic,
        /// <summary>
        /// Equisolid angle projection. (equal-area projection)
        /// </summary>
        Equisolid
    }

    /// <summary>
    /// Center and Size locate the fisheye circle in the source image; FocalLength and Projection
    /// set how its distortion is undone.
    /// </summary>
    public interface IFisheyeImageParams
    {
        Size Size { get; }
        Point Center { get; }
        double FocalLength { get; }
        FisheyeProjection Projection { get; }
    }

    public interface IFisheyeControl : IDisposable
    {
        FisheyeMode Mode { get; set; }
        FisheyeMountType MountType { get; set; }
        /// <summary>
        /// MountAngle, Pan, Tilt and FieldOfView are doubles, while the panorama parameters take
        /// whole numbers.
        /// </summary>
        double MountAngle { get; set; }
        double Pan { get; }
        double Tilt { get; }
        double FieldOfView { get; set; }

        IFisheyeImageParams GetImageParams();

        void SetImageParams(Size size, Point center, double focalLength, FisheyeProjection projection);
        /// <summary>
        /// Pan and Tilt have no setters, so this method is the only way to change them.
        /// </summary>
        void SetPanTilt(double panDegrees, double tiltDegrees);
        /// <summary>
        /// Ceiling panorama bands are measured from the circle's edge and centre; wall bands are
        /// measured from top and bottom.
        /// </summary>
        void SetCeilingPanoramaParams(int startAngle, int angularWidth, int degreesFromEdge, int degreesFromCenter);
        void SetWallPanoramaParams(int startAngle, int angularWidth, int degreesFromTop, int degreesFromBottom);
    }
}
