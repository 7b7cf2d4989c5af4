/*
 * Presents one stream as a pane, passing fill mode, position, viewport, enabled state, status and
 * error through to the base class's NativeStream. RequestedPosition and Position both use
 * NativeStream.Position, so a requested position reads back at once as the position. Codec,
 * timestamp, resolution and current image have fixed values here, and fisheye dewarping is
 * refused.
 */
using System;
using System.Windows;
using LandaTia.Video.Interfaces;

namespace LandaTia.Video.Oscar
{
    /// <summary>
    /// A pane of a D3dVideoSurface showing one stream.
    /// </summary>
    public class VideoPane : VideoStream, IVideoPane
    {
        public VideoPane(OscarContext oscarContext) : base(oscarContext)
        {
        }

        public virtual FillMode FillMode
        {
            get { return this.NativeStream.FillMode; }
            set { this.NativeStream.FillMode = value; }
        }

        public virtual CodecType VideoCodecType
        {
            // Always reports UnknownCodec.
            get { return CodecType.UnknownCodec; }
        }

        public virtual Rect RequestedPosition
        {
            get { return this.NativeStream.Position; }
            set { this.NativeStream.Position = value; }
        }

        public virtual Rect Position
        {
            get { return this.NativeStream.Position; }
        }

        /// <summary>
        /// The image's area; empty while no frame has been decoded.
        /// </summary>
        public virtual Rect VideoPosition
        {
            // Resolution here always returns null, so this is Rect.Empty unless a derived class
            // overrides Resolution.
            get { return this.Resolution == null ? Rect.Empty : this.Position; }
        }

        public virtual MediaStatus VideoStatus
        {
            get { return this.NativeStream.Status; }
        }

        public virtual MediaErrorType VideoErrorType
        {
            get { return this.NativeStream.Error; }
        }

        public virtual Rect ViewPort
        {
            get { return this.NativeStream.ViewPort; }
            set { this.NativeStream.ViewPort = value; }
        }

        public virtual DateTime? RenderedTimestamp
        {
            // Always null.
            get { return null; }
        }

        public virtual Size? Resolution
        {
            get { return null; }
        }

        /// <summary>
        /// Null while the pane is not connected.
        /// </summary>
        public virtual StreamStats VideoStreamStats
        {
            // Any status other than Idle yields a StreamStats built from 0 and 0.
            get { return this.VideoStatus == MediaStatus.Idle ? null : new StreamStats(0, 0); }
        }

        public virtual bool Enabled
        {
            get { return this.NativeStream.Enabled; }
            set { this.NativeStream.Enabled = value; }
        }

        public virtual void ClearViewPort()
        {
            // Rect.Empty is the value written to mean no viewport.
            this.NativeStream.ViewPort = Rect.Empty;
        }

        public virtual System.Drawing.Image GetCurrentImage()
        {
            // Always null, so callers must handle a missing image.
            return null;
        }

        /// <summary>
        /// Dewarping is done by the native engine's fisheye control, which is not here.
        /// </summary>
        public override IFisheyeControl EnableFisheye()
        {
            // Callers reach NotSupportedException on every call.
            throw new NotSupportedException("Fisheye dewarping is not available.");
        }

        /// <summary>
        /// Does nothing, so it can be called whether or not fisheye was ever enabled.
        /// </summary>
        public override void DisableFisheye()
        {
        }
    }
}
