/*
 * Provides a command that opens the upgrade page in the browser for users without a premium
 * account. Its enabled state comes from an account lookup for the current username. Executing it
 * picks an address based on whether an identity exists, then navigates on the thread pool, and any
 * failure shows a message.
 */
using System;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Presentation.Light;
using Bradatro.Entities;

namespace Bradatro.Presentation.Quality
{
	public class GoProViewModel : ViewModelBase
	{
		public ICommand NavigateToGoProLink
		{
			get
			{
				return this.CommandProvider().GetAsync<Unit>( "NavigateToGoProLink",
				                                        builder =>
				                                            {
				                                            // Enabled is the negation of the user's premium
				                                            // flag, so premium accounts see the command disabled
				                                            // once the lookup reports.
				                                            var	canExecuteAsyncValue = this.Services().AccountMonitor.GetUserDetails(this.Services().Authentication.CurrentIdentity.Username).Select(user => !user.IsPremiumAccount);
				                                            // StartWith(true) reports enabled before the lookup
				                                            // yields; without it the state stays unknown until
				                                            // then.
				                                            return builder.
				                                                CanExecute(canExecuteAsyncValue.StartWith(ThreadPoolScheduler, true))
				                                                .Execute( _ => this.Services().Authentication.Identity.AsAsyncValue().SelectValue( identity => identity == null 
					                                                                                                 ? AsyncValue.Return(new Uri("http://upgrade.example/upgrade?utm_source=windtu&utm_medium=goPRO"))
					                                                                                                 : this.Services().SiteLoginService.GetNavigateToUri( "http://upgrade.example/upgrade?utm_source=windtu&utm_medium=goPRO" )
					                                                                            ).SelectValue( uri => this.Services().Browser.NavigateTo( uri, ThreadPoolScheduler ) ))
				                                                .Error(ex => this.Services().Messaging.Show(string.Format(CultureInfo.CurrentCulture, "Could not navigate to the Snapshelf Go Pro section." )));
				                                            }
				                    );
			}
		}
	}
}
