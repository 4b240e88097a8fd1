/*
 * Wizard page's navigation buttons: given its own page and an optional next action, it finds the
 * following page in Constants.WizardPages, runs the action, and then either navigates there (Next)
 * or stores the completed flag (Complete). With no action it runs a no-op on the thread pool.
 */
using System;
using System.Linq;
using ApplicationFramework.Presentation;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using System.Windows.Input;
using System.Reactive;
using System.Reactive.Linq;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Navigation;

namespace Bradatro.Presentation.Wizard
{
	/// <summary>
	/// View model for <see cref="WizardNavigationView"/>
	/// </summary>
	public class WizardNavigationViewModel : ViewModelBase
	{
		private static readonly velneNex.Umbrella.Logging.ILog _log 
			= velneNex.Umbrella.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly ApplicationPages _page;
		private readonly Func<IAsyncValue<Unit>> _next;

		///<summary>
		///Initializes a new instance of <see cref="WizardNavigationViewModel"/>
		///</summary>
		public WizardNavigationViewModel(ApplicationPages page, Func<IAsyncValue<Unit>> next = null)
		{
			_page = page;
			_next = next;
		}

		/// <summary>
		/// Navigate to the next page
		/// </summary>
		public ICommand Next
		{
			get
			{
				// CanExecute is a single value read when the getter builds the command; navigation
				// happens only in Callback, after the next action has run.
				return this.CommandProvider()
					.GetAsync<Unit>(
						"Next",
						b =>
							b
								.CanExecute(
									Observable.Return(NextPage.HasValue, ThreadPoolScheduler)
								)
								.Execute(_ => { return (_next ?? DefaultNext)(); })
								.Callback(_ => this.Services().Navigation.NavigateTo(NextPage.Value))
								.Error(e => _log.Warn("Cannot navigate to next wizard page", e)));
			}
		}

		/// <summary>
		/// Runs the page's next action, then stores the setting that marks the wizard as completed.
		/// </summary>
		public ICommand Complete
		{
			get
			{
				return this.CommandProvider()
					.GetAsync<Unit>(
						"Complete",
						b =>
							b
								.Execute(_ => (_next ?? DefaultNext)()
									.SelectValue(__ => this.Services().Settings.SetValue("Wizard.Completed", true)))
								.Error(err => _log.Error("Failed to complete wizard", err)));
			}
		}

		public bool HasNextPage
		{
			get
			{
				return NextPage.HasValue;
			}
		}

		/// <summary>
		/// Does nothing but return Unit, so pages without their own action still go through the
		/// same async path.
		/// </summary>
		private Func<IAsyncValue<Unit>> DefaultNext
		{
			get
			{
				return () => AsyncValue.DeferredStart(() => Unit.Default, ThreadPoolScheduler);
			}
		}

		private ApplicationPages? NextPage
		{
			get
			{
				// Casting to nullable makes FirstOrDefault return null instead of Unknown (0);
				// e.g. with pages [A, B, C], B gives C, while C or a page not in the list gives
				// null.
				return Constants.WizardPages
					.SkipWhile(p => p != _page)
					.Skip(1)
					.Cast<ApplicationPages?>()
					.FirstOrDefault();
			}
		}
	}
}
