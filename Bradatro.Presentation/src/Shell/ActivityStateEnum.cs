namespace Bradatro.Presentation.Shell
{
	/// <summary>
	/// Represents user's overall activity status
	/// </summary>
	public enum ActivityStateEnum
	{
		/// <summary>
		/// Unknown state
		/// </summary>
		Unknown,

		/// <summary>
		/// Idle
		/// </summary>
		Idle,

		/// <summary>
		/// Uploading/syncying
		/// </summary>
		Uploading,

		/// <summary>
		/// Error mode
		/// </summary>
		InError,
		/// <summary>
		/// Communitying
		/// </summary>
		Community
	}
}
