/*
 * Gives derived windows a chrome with no caption area, square corners and no Aero caption buttons;
 * the resize border is 2 units on left and top, 4 on right and bottom.
 */
using System.Windows;
using System.Windows.Shell;
using System.Windows.Interop;
using System.Windows.Controls;

namespace WinSpotMonitor
{
    public class WindowBase : Window
    {
        public WindowBase()
        {
            WindowChrome windowChrome = new WindowChrome()
            {
                ResizeBorderThickness = new Thickness(2, 2, 4, 4),
                GlassFrameThickness = new Thickness(-1),
                CaptionHeight = 0,
                CornerRadius = new CornerRadius(0),
                UseAeroCaptionButtons = false
            };

            WindowChrome.SetWindowChrome(this, windowChrome);
        }
    }
}
