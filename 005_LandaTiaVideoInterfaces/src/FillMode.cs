namespace LandaTia.Video.Interfaces
{
    /// <summary>
    /// Indicates how the image in a control should be resized to fit the space available.
    /// </summary>
    public enum FillMode
    {
        /// <summary>
        /// Original keeps the image's own size; Stretch fills the space available.
        /// </summary>
        Original,
        Stretch
    }
}
