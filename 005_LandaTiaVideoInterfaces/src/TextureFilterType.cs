namespace LandaTia.Video.Interfaces
{
	/// <summary>
	/// Indicates the filter type to use when downscaling textures.
	/// </summary>
	public enum TextureFilterType
	{
		/// <summary>
		/// No filter.
		/// </summary>
		None,
		/// <summary>
		/// Linear filter.
		/// </summary>
		Linear,
		/// <summary>
		/// Anisotropic filter.
		/// </summary>
		Anisotripic
	}
}
