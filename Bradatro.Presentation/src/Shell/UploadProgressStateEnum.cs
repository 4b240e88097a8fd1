namespace Bradatro.Presentation.Shell
{
	/// <summary>
	/// Represents upload progress states
	/// </summary>
	public enum UploadProgressStateEnum
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown,
		/// <summary>
		/// UploadProgress from auto upload. "Checking for more media"
		/// </summary>
		InProgressFromAutoBackup,
		/// <summary>
		/// UploadProgress from manual upload
		/// </summary>
		InProgressFromManualUpload,
		/// <summary>
		/// Completed
		/// </summary>
		Completed,
		/// <summary>
		/// Idle 
		/// </summary>
		Idle,
		/// <summary>
		/// In error
		/// </summary>
		InError,
		/// <summary>
		/// No uploads
		/// </summary>
		NoUploads
	}
}
