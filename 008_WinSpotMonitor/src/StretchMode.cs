namespace WinSpotMonitor
{
    /// <summary>
    /// Fill mode values of Constants.FillModeOptions: Preserve keeps the video's own size
    /// (FillMode.Original).
    /// </summary>
    public static class StretchMode
    {
        public const int Preserve = 0;
    }
}
