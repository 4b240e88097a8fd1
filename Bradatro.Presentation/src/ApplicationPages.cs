using velneNex.Umbrella.Presentation.Navigation;

namespace Bradatro.Presentation
{
	/// <summary>
	/// All available navigable views in this application.
	/// </summary>
	public enum ApplicationPages
	{
		/// <summary>
		/// Unknown page.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Open account login page on the website
		/// </summary>
		BradatroLogin,

		/// <summary>
		/// Open registration page on the website
		/// </summary>
		Register,

		/// <summary>
		/// Application info like version and build number
		/// </summary>
		About,

		/// <summary>
		/// Manual chose a list of files. Upload all files once.
		/// </summary>
		ManualUpload,

		/// <summary>
		/// Shows progress of the uploading files.
		/// </summary>
		UploadProgress,
		
		/// <summary>
		/// User preferences (folders and so on)
		/// </summary>
		Preferences,
		
		/// <summary>
		/// Quality settings
		/// </summary>
		Quality,

		/// <summary>
		/// Privacy settings
		/// </summary>
		Privacy,

		/// <summary>
		/// Open account page on the website
		/// </summary>
		Account,
		
		/// <summary>
		/// First Ux Shell
		/// </summary>
		FirstUxShell,

		/// <summary>
		/// First Ux Step1
		/// </summary>
		FirstUxStep1,

		/// <summary>
		/// First Ux Step 2
		/// </summary>
		FirstUxStep2,

		/// <summary>
		/// First Ux Step 3
		/// </summary>
		FirstUxStep3,
		/// <summary>
		/// The wizard steps; their navigation order comes from Constants.WizardPages, not from the
		/// order declared here.
		/// </summary>
		WizardPreferences,
		WizardPrivacy,
		WizardQuality,
		WizardEducation,
		/// <summary>
		/// Comes after the wizard pages, so inserting members before it shifts its underlying
		/// value.
		/// </summary>
		Empty,
		/// <summary>
		/// Names the start-up redirect uses; LoginCompletedPage and AlbumList open the upload
		/// progress page, where the setup flows also end.
		/// </summary>
		LoginPage = BradatroLogin,
		ManualUploadPage = ManualUpload,
		LoginCompletedPage = UploadProgress,
		AlbumList = UploadProgress
	};
}
