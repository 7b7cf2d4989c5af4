/*
 * Reads display DPI through Win32. GetDpi asks Shcore for the effective DPI of the monitor nearest
 * a point, and GetSystemDpi asks GDI for the screen's horizontal pixels per logical inch. Each
 * falls back to 96 when its library cannot be loaded.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace WinSpotMonitor
{
    public static class DpiForMonitor
    {
        public enum DeviceCap
        {
            LOGPIXELSX = 88,
            LOGPIXELSY = 90,
        }

        private enum DpiType
        {
            Effective = 0,
            Angular = 1,
            Raw = 2,
        }

        private const int SOk = 0;
        /// <summary>
        /// Makes MonitorFromPoint return the nearest monitor rather than none when the point lies
        /// off every screen.
        /// </summary>
        private const int MonitorDefaulttonearest = 2;
        private const int EInvalidarg = -2147024809;

        [DllImport("User32.dll")]
        static extern IntPtr MonitorFromPoint([In]System.Drawing.Point pt, [In]uint dwFlags);

        [DllImport("Shcore.dll")]
        private static extern IntPtr GetDpiForMonitor([In]IntPtr hmonitor, [In]DpiType dpiType, out uint dpiX, out uint dpiY);

        [DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetDeviceCaps(IntPtr hDC, int nIndex);


        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        public static void GetDpi(out uint dpiX, out uint dpiY, Point monitorPoint)
        {
            // LoadLibrary serves as the probe, so on a system without Shcore.dll the call returns
            // 96 by 96 instead of failing on the missing export.
            if (!CheckLibrary("Shcore.dll"))
            {
                dpiX = 96;
                dpiY = 96;
                return;
            }
            // The return value is an HRESULT: zero leaves the out values set, the invalid-argument
            // code raises ArgumentException, and any other code raises COMException.
            var result = GetDpiForMonitor(MonitorFromPoint(monitorPoint, MonitorDefaulttonearest), DpiType.Effective, out dpiX, out dpiY).ToInt32();
            switch (result)
            {
                case SOk:
                    return;
                case EInvalidarg:
                    throw new ArgumentException();
                default:
                    throw new COMException();
            }
        }

        public static int GetSystemDpi()
        {
            if (!CheckLibrary("gdi32.dll"))
            {
                return 96;
            }
            // Graphics.FromHwnd with a zero handle gives a context for the whole screen, and the
            // HDC taken from it must be released before the Graphics is disposed.
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                IntPtr hdc = graphics.GetHdc();
                var dpiValue = GetDeviceCaps(hdc, (int)DeviceCap.LOGPIXELSX);
                graphics.ReleaseHdc(hdc);
                return dpiValue;
            }
        }

        private static bool CheckLibrary(string fileName)
        {
            return LoadLibrary(fileName) != IntPtr.Zero;
        }
    }
}
