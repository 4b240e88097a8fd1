using ApplicationFramework.Presentation;
using Bradatro.Presentation.Privacy;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Navigation;

namespace Bradatro.Presentation.Wizard
{
	/// <summary>
	/// View model for <see cref="PrivacyView"/>
	/// </summary>
	internal class WizardPrivacyViewModel : PrivacyViewModel
	{
		/// <summary>
		/// The view model for the Navigation view
		/// </summary>
		public WizardNavigationViewModel WizardNavigation { get; private set; }

		/// <summary>
		/// Initializes a new instance of <see cref="WizardPrivacyViewModel"/>.
		/// </summary>
		public WizardPrivacyViewModel()
		{
			// Registered as a child; with no next action given, Next uses the default no-op before
			// navigating.
			RegisterChildViewModels(
				WizardNavigation
				= new WizardNavigationViewModel(ApplicationPages.WizardPrivacy)
			);
		}
	}
}
