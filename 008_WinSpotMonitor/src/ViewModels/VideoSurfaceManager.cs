/*
 * Owns the Direct3D surface that all camera panes draw into. It creates the multi-video display,
 * exposes it to WPF through a D3DImage inside an ImageBrush, and builds the camera video, render
 * and division view models that share it. Render is throttled by ShouldRender. It then locks the
 * D3DImage, points its back buffer at the display's surface, lets the display draw, marks the
 * whole image dirty and unlocks it. Resize updates SurfaceSize, which RenderVideoViewModel reads
 * for pane layout, and passes the new size to the display.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using log4net;
using LandaTia.Core.Exec;
using LandaTia.Core.Network;
using LandaTia.Video;
using WinSpotMonitor.Model;
using WinSpotMonitor.ViewModels.Interfaces;

namespace WinSpotMonitor.ViewModels
{
    public class VideoSurfaceManager : ViewModelBase, IVideoSurfaceManager, IVideoRenderInfo
    {
        #region Static Members

        private static readonly ILog Log = LogManager.GetLogger(typeof (VideoSurfaceManager));
        /// <summary>
        /// Minimum gap between two draws. Render calls that come sooner are dropped.
        /// </summary>
        private static readonly TimeSpan DefaultMinRenderInterval = TimeSpan.FromMilliseconds(2);

        #endregion /Static Members

        #region Member Variables

        private readonly D3DImage d3DImage;
        private readonly ImageBrush d3DImageBrush;
        private readonly IMultiVideoDisplay display;
        private readonly IDvrInfoManager dvrInfoManager;
        private readonly IReactor reactor;
        private TimeSpan lastRenderTime;

        #endregion /Member Variables

        #region Constructors

        public VideoSurfaceManager(IMultiVideoDisplayFactory displayFactory, IReactor reactor,
                                   IDvrInfoManager dvrInfoManager)
        {
            this.reactor = reactor;
            this.dvrInfoManager = dvrInfoManager;

            // The display is created at 100 by 100 pixels; Resize changes both this size and the
            // display later.
            SurfaceSize = new Size(100, 100);

            display = displayFactory.Create(new D3DVideoSurfaceFactory(), new VideoPlaybackGroupFactory(),
                                            new DotNetDnsHelper(), (int) SurfaceSize.Width,
                                            (int) SurfaceSize.Height);

            d3DImage = new D3DImage();
            // The brush wraps the single D3DImage, so every consumer of D3DImageBrush shows the
            // same surface.
            d3DImageBrush = new ImageBrush { ImageSource = d3DImage };
        }

        #endregion /Constructors

        #region Properties

        public Size SurfaceSize { get; private set; }

        public ImageBrush D3DImageBrush
        {
            get { return d3DImageBrush; }
        }

        public IMultiVideoDisplay Display
        {
            get { return display; }
        }

        #endregion /Properties

        #region Other Public Functions

        public ICameraVideoViewModel CreateCameraVideo(OsdSettingsViewModel osdSettingViewModel)
        {
            // Each call creates a new pane view model on the shared display, with its own
            // OsdViewModel.
            return new CameraVideoViewModel(display, new OsdViewModel(), osdSettingViewModel, dvrInfoManager, reactor, this);
        }

        public IRenderVideoViewModel CreateRenderVideoViewModel(OsdSettingsViewModel osdSettingsViewModel)
        {
            // Each call creates a new render view model that lays out its panes on this surface.
            return new RenderVideoViewModel(this, reactor);
        }

        public IDivisionManager CreateDivisionManager(Division division,
                                                      WinSpotMonitor.Interfaces.IDivisionSurface divisionSurface)
        {
            return new DivisionManager(division, divisionSurface);
        }

        public void Render(TimeSpan renderingTime)
        {
            if (!ShouldRender(renderingTime))
            {
                return;
            }

            // WPF reports the front buffer as unavailable, for example while the Direct3D device
            // is lost, and the frame is skipped in that case.
            if (d3DImage != null && d3DImage.IsFrontBufferAvailable)
            {
                IntPtr surfacePointer = display.Surface;
                // A zero pointer means the display has no surface, so nothing is drawn and
                // PreRender is not raised.
                if (surfacePointer != IntPtr.Zero)
                {
                    // PreRender is raised only when a draw actually goes ahead, just before the
                    // image is locked.
                    if (PreRender != null)
                    {
                        PreRender(this, EventArgs.Empty);
                    }

                    try
                    {
                        d3DImage.Lock();
                        // The back buffer must be set while the image is locked. Passing true
                        // allows WPF's software fallback for the surface.
                        d3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, surfacePointer, true);
                        display.Render();
                        // The whole image is marked dirty, so WPF recopies every pixel each frame.
                        d3DImage.AddDirtyRect(new Int32Rect(0, 0, d3DImage.PixelWidth, d3DImage.PixelHeight));
                    }
                    catch (Exception e)
                    {
                        Log.WarnFormat("Failed to render video surface: {0}", e.Message);
                        // Any failure during the draw resets the display, and that frame is lost.
                        display.Reset();
                    }
                    finally
                    {
                        // Unlock runs in finally, so a failed draw never leaves the image locked.
                        d3DImage.Unlock();
                    }
                }
            }
        }

        public event EventHandler PreRender;

        private bool ShouldRender(TimeSpan renderTime)
        {
            // For example, with the last draw at 10 ms, a call at 11 ms returns false, and a call
            // at 12 ms returns true and moves the mark to 12 ms. The mark starts at zero.
            if (renderTime - lastRenderTime >= DefaultMinRenderInterval)
            {
                lastRenderTime = renderTime;
                return true;
            }

            return false;
        }

        public void Resize(Size size)
        {
            SurfaceSize = size;
            // The stored size and the display's size are always set together, keeping layout and
            // drawing in step.
            display.Resize(SurfaceSize);
        }

        /// <summary>
        /// Cleans up any managed resources
        /// </summary>
        protected override void OnDisposeManagedResources()
        {
            ((IDisposable)display).Dispose();
        }

        #endregion /Other Public Functions
    }
}
