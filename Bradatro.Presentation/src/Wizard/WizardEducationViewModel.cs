using ApplicationFramework.Presentation;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Navigation;

namespace Bradatro.Presentation.Wizard
{
	/// <summary>
	/// View model for <see cref="WizardEducationView"/>
	/// </summary>
	public class WizardEducationViewModel : ViewModelBase
	{
		/// <summary>
		/// The view model for the Navigation view
		/// </summary>
		public WizardNavigationViewModel WizardNavigation { get; private set; }

		/// <summary>
		/// Initializes a new instance of <see cref="WizardEducationViewModel"/>.
		/// </summary>
		public WizardEducationViewModel()
		{
			// Registered as a child so the navigation view model shares this page's lifecycle; the
			// page value is what locates this step in the wizard order.
			RegisterChildViewModels(
				WizardNavigation 
				= new WizardNavigationViewModel(ApplicationPages.WizardEducation)
			);
		}
	}
}
