/*
 * Backs the account screen. The constructor registers the upgrade monitor as a child view model.
 * OnInjected, which runs once services are available, starts two subscriptions: one loads the
 * current user's profile picture onto the dispatcher, and the other re-runs the AccountDetails
 * fetch on later account changes until navigation begins. Username and AccountDetails are async
 * values read from the authentication and account monitor services. The commands sign out, or get
 * a navigation URI from the site login service and open it in the browser. GetMoreStorage is
 * enabled or disabled by the loaded AccountDetails value together with Constants.ProAccounts.
 */
namespace Bradatro.Presentation.Account
{
    using System;
    using System.Reactive.Linq;
    using System.Windows.Input;
    using ApplicationFramework.Extensions;
    using global::Bradatro.Business.Services.AccountStorageStatus;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Client.Commands;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Presentation.Light;
    using velneNex.Umbrella.Presentation.Light.Extensions;

    public class AccountViewModel : ViewModelBase
    {
        public AccountViewModel()
        {
            // The child is created and registered in the constructor, so it exists before
            // injection; services are first used in OnInjected.
            this.RegisterChildViewModels(this.UpgradeMonitor = new UpgradeMonitorViewModel());
        }

        protected override void OnInjected()
        {
            base.OnInjected();

            // ObserveOn moves the ProfilePicture assignment onto the dispatcher scheduler. The
            // empty onNext works because the Select performs the assignment. On error the failure
            // is only logged, and ProfilePicture keeps its previous value.
            this.Services().AccountMonitor.GetUserDetails(this.Services().Authentication.CurrentIdentity.Username)
                .Select(user => user.ProfilePicture)
                .ObserveOn(this.DispatcherScheduler)
                .Select(image => this.ProfilePicture = image)
                .Subscribe(_ => { }, _ => this.Log().Error("Could not get User details"))
                .DisposeWith(this.Subscriptions);

            // Skip(1) ignores the first account value, so only later changes trigger Fetch.
            // TakeUntil ends the subscription at the first OnNavigating event, so refreshes stop
            // once the user starts leaving the page.
            this.Services().AccountMonitor.Account
                .Skip(1)
                .Do(_ => this.AccountDetails.Fetch.Execute())
                .TakeUntil(this.Services().Navigation.OnNavigating)
                .Subscribe(_ => { }, _ => this.Log().Error("Could not refresh Account details"))
                .DisposeWith(this.Subscriptions);
        }

        public UpgradeMonitorViewModel UpgradeMonitor { get; set; }

        public IAsyncValueViewModel Username
        {
            get
            {
                // Maps each identity to its Username. The value is keyed "Username" in the
                // provider, like the other async values here.
                return this.AsyncValueViewModelProvider()
                    .Get<string>(
                        "Username",
                        builder =>
                        builder.Execute(
                            () => this.Services().Authentication.Identity
                                      .Trim()
                                      .Select(identity => identity.Username)
                                      .AsAsyncValue()
                        )
                    );
            }
        }

        /// <summary>
        /// The account as AccountMonitor.Account reads it when the value is fetched. Fetch reads it
        /// again on demand.
        /// </summary>
        public IAsyncValueViewModel AccountDetails
        {
            get
            {
                return this.AsyncValueViewModelProvider()
                    .Get<AccountInfo>("AccountDetails",
                         builder =>
                         builder.Execute(
                             () =>
                             this.Services().AccountMonitor.Account.AsAsyncValue()
                         )
                    );
            }
        }

        /// <summary>
        /// The value is stored in the base class's property store under the key "ProfilePicture".
        /// OnInjected sets it from the user details on the dispatcher.
        /// </summary>
        public string ProfilePicture
        {
            get { return this.GetValue<string>("ProfilePicture"); }
            set { this.SetValue("ProfilePicture", value); }
        }

        public ICommand SignOut
        {
            get
            {
                // Performance labels the sign-out call as "AccountViewModel.SignOut". On success
                // only a debug line is logged; a failure is logged with its exception.
                return this.CommandProvider()
                    .GetAsync<bool>("SignOut",
                              builder =>
                              builder.Execute(
                                  _ => this.Services().Authentication.SignOut()
                                           .Performance("AccountViewModel.SignOut")
                              )
                                     .Callback(_ => this.Log().Debug("The user has been signed out!"))
                                     .Error(e => this.Log().Error("Failed to sign out", e))
                    );
            }
        }

        public ICommand ViewPlanOptions
        {
            get
            {
                // The upgrade URL is written inline here and also exists as Constants.GoProLink,
                // so both must change together. The URI from GetNavigateToUri is opened with the
                // browser service on the thread-pool scheduler.
                return this.CommandProvider()
                    .GetAsync("ViewPlanOptions",
                              builder =>
                              builder.Execute(
                                  _ =>
                                  this.Services().SiteLoginService.GetNavigateToUri(
                                      "http://site.example/upgrade?utm_source=windtu&utm_medium=goPRO")
                                      .SelectValue(
                                          uri => this.Services().Browser.NavigateTo(uri, this.ThreadPoolScheduler)
                                      )
                              )
                              .Error(
                                  ex =>
                                  this.Services().Messaging.Show("Unable to view the plan options at the moment."))
                    );
            }
        }

        public ICommand GetMoreStorage
        {
            get
            {
                // CanExecute follows AccountDetails.Value and casts each context value to
                // AccountInfo. The command is enabled when that value is null or its level is not
                // in ProAccounts. For example, an AccountLevel.Pro account disables it, while a
                // null account enables it. The pricing URL duplicates
                // Constants.UpgradeAccountLink.
                return this.CommandProvider()
                    .GetAsync("GetMoreStorage",
                              builder =>
                              builder.CanExecute(
                                      this.AccountDetails.Value.Select(
                                          context => (AccountInfo) context.Value)
                                          .Select(u => u == null || !Constants.ProAccounts.Contains(u.AccountLevel)))
                                 .Execute(
                                  _ =>
                                      this.Services().SiteLoginService.GetNavigateToUri(
                                          "http://site.example/pricing?utm_source=windtu&utm_medium=pricing")
                                      .SelectValue(
                                          uri =>
                                              this.Services().Browser.NavigateTo(uri,
                                                                                 this.ThreadPoolScheduler))
                                  )
                                 .Error(
                                     ex => this.Services().Messaging.Show("Unable to get more storage at the moment.")))
                                ;
            }
        }
    }
}
