using ApplicationFramework.Presentation;
using Bradatro.Presentation.Quality;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Navigation;

namespace Bradatro.Presentation.Wizard
{
	/// <summary>
	/// View model for <see cref="QualityView"/>
	/// </summary>
	public class WizardQualityViewModel : QualityViewModel
	{
		/// <summary>
		/// The view model for the Navigation view
		/// </summary>
		public WizardNavigationViewModel WizardNavigation { get; private set; }

		/// <summary>
		/// Initializes a new instance of <see cref="WizardQualityViewModel"/>.
		/// </summary>
		public WizardQualityViewModel()
		{
			// Registered as a child; with no next action given, Next uses the default no-op before
			// navigating.
			RegisterChildViewModels(
				WizardNavigation
				= new WizardNavigationViewModel(ApplicationPages.WizardQuality)
			);
		}
	}
}
