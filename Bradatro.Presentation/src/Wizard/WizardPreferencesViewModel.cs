/*
 * Wizard version of the preferences page: its navigation child runs SaveContext before moving on,
 * and Last sets the manual-upload setting and jumps straight to the final wizard page.
 */
using System;
using ApplicationFramework.Presentation;
using Bradatro.Presentation.Preferences;
using System.Linq;
using Bradatro.Presentation.Shell;
using velneNex.Umbrella.Presentation.Light;
using System.Windows.Input;
using velneNex.Umbrella.Presentation.Navigation;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using System.Reactive;
using System.Reactive.Linq;

namespace Bradatro.Presentation.Wizard
{
	/// <summary>
	/// View model for <see cref="WizardPreferencesView"/>
	/// </summary>
	public class WizardPreferencesViewModel : PreferencesViewModel
	{
		private static readonly velneNex.Umbrella.Logging.ILog _log 
			= velneNex.Umbrella.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The view model for the Navigation view
		/// </summary>
		public WizardNavigationViewModel WizardNavigation { get; private set; }

		/// <summary>
		/// Initializes a new instance of <see cref="WizardPreferencesViewModel"/>.
		/// </summary>
		public WizardPreferencesViewModel()
		{
			// Passing SaveContext as the next action means Next and Complete both run it before
			// navigating or marking the wizard completed.
			RegisterChildViewModels(
				WizardNavigation 
					= new WizardNavigationViewModel(ApplicationPages.WizardPreferences, (Func<IAsyncValue<Unit>>)SaveContext) // C# infers the wrong return type otherwise.
			);
		}

		public ICommand Last
		{
			get
			{
				// Execute stores "Wizard.ManualUpload" and Callback then navigates to the last
				// wizard page, skipping any pages in between.
				return this.CommandProvider()
					.GetAsync<Unit>(
						"Last",
						b =>
							b
								.CanExecute(
									Observable.Return(LastWizardPage.HasValue, ThreadPoolScheduler)
								)
								.Execute(_ => this.Services().Settings.SetValue("Wizard.ManualUpload", true))
								.Callback(_ => this.Services().Navigation.NavigateTo(LastWizardPage.Value))
								.Error(e => _log.Warn("Cannot navigate to the last wizard page", e)));
			}
		}

		private ApplicationPages? LastWizardPage
		{
			get
			{
				// The nullable cast lets an empty WizardPages give null, which disables Last,
				// instead of Unknown (0).
				return
					Constants.WizardPages
					.Cast<ApplicationPages?>()
					.LastOrDefault();
			}
		}
	}
}
