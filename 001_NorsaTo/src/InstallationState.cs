namespace NorsaTo
{
	/// <summary>
	/// Main User Interface states
	/// </summary>
	public enum InstallationState
	{
		Initializing,
		Detecting,
		Waiting,
		Planning,
		Applying,
		Applied,
		Failed,
	}

	/// <summary>
	/// Installation detection states
	/// </summary>
	public enum DetectionState
	{
		Absent,
		Present,
		Newer,
	}
	public enum Error
	{
		/// <summary>
		/// Compared with the engine error code to tell a user cancel from a real failure.
		/// </summary>
		UserCancelled = 1223,
	}
}
