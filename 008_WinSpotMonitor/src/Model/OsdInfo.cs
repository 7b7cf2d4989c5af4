namespace WinSpotMonitor.Model
{
    /// <summary>
    /// Which parts of the on-screen display are shown; DefaultOsd is shared by the displays.
    /// </summary>
    public class OsdInfo
    {
        public static readonly OsdInfo DefaultOsd = new OsdInfo { OsdVisible = true, CameraNameVisible = true };

        public bool OsdVisible { get; set; }

        public bool CameraNameVisible { get; set; }
    }
}
