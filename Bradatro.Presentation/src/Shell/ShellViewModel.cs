/*
 * Runs the main window shell. It shows or hides the window from navigation, and for each
 * application mode on the modes stream it applies that mode's visible pages, allowed pages,
 * navigation flags and redirect page. It also exposes the window and navigation commands the view
 * binds to. Each new mode replaces the locator used to resolve services and, through a serial
 * disposable, swaps the guard that cancels navigation outside the allowed pages and the feed that
 * decides whether Back is enabled. OnInjected wires everything in order: logging and history
 * trimming, the initial empty page, mode handling, pipe requests and bring-to-front requests. All
 * subscriptions are collected in Subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using CommonServiceLocator;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Navigation;
using Bradatro.Business.Services.AccountStorageStatus;
using Bradatro.Business.Services.Contracts;
using Bradatro.Presentation.ManualUpload;
using ApplicationFramework.Contracts;
using ApplicationFramework.Extensions;
using ApplicationFramework.Services.Messaging;
using ApplicationFramework.Utilities.Status;
using Bradatro.Presentation;
using velneNex.Umbrella.Services.Messaging;

namespace Bradatro.Presentation.Shell {
    public class ShellViewModel : ViewModelBase {
        /// <summary>
        /// The mode stream from the constructor is subscribed twice: in OnInjected to apply each
        /// mode, and in RegisterDisposables to switch the per-user subscriptions.
        /// </summary>
        private readonly IObservable<ApplicationMode> _applicationMode;
        /// <summary>
        /// Holds the current mode's navigation guard and Back-state subscriptions. Assigning a new
        /// value disposes the previous mode's pair, so only one guard is ever active.
        /// </summary>
        private readonly SerialDisposable _applyModeSubscription;
        /// <summary>
        /// Feeds the Back command's can-execute state. HandleCanGoBack pushes combined values into
        /// it, and pushes false when its sequence terminates.
        /// </summary>
        private readonly Subject<bool> _canGoBack;
        private StatusAggregatorViewModel _statusViewModel;
        /// <summary>
        /// Locator of the most recently applied mode. It stays null until the first mode arrives,
        /// and the ServiceLocator override falls back to the base locator while it is null.
        /// </summary>
        private IServiceLocator _currentModeServiceLocator;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ShellViewModel(IObservable<ApplicationMode> modes) {
            _applyModeSubscription = new SerialDisposable();
            _canGoBack = new Subject<bool>();
            _applicationMode = modes;
            // The tray receives the same mode stream, so it reacts to mode changes on its own.
            RegisterChildViewModels(
                Tray = new TrayViewModel(modes)
            );
        }

        protected override void OnInjected() {

            base.OnInjected();

            // The shell starts hidden. The NavigatedTo handler sets visibility afterwards from
            // each target page.
            IsVisible = false;

            this.Services().Navigation.OnNavigating
                .Subscribe(n => this.Log().InfoFormat("Navigating from {0} to {1}", n.Source, n.Target),
                e => this.Log().InfoFormat("Error on navigation from {0}", e.Source)).DisposeWith(Subscriptions);

            // This handler is attached as a plain event, not as an observable, so it is not
            // collected in Subscriptions.
            this.Services().Navigation.NavigatedTo += (snd, e) => {
                this.Log().InfoFormat("Navigated to {0}", e.Page);
                SelectedPage = e.Page;
                // Navigating to the empty page is how the shell hides itself; every other page
                // makes it visible.
                IsVisible = e.Page != ApplicationPages.Empty;

                var navController = this.Services().Navigation;
                //if navigation is to empty page, from navigation history clean all previous appliationpage from signed in modes, except the empty page
                if (!IsVisible) {
                    // Removes earlier entries until there is no previous entry or RemovePrevious
                    // returns false. After hiding, Back then has nothing earlier to return to.
                    while (navController.History.Previous != null && navController.RemovePrevious()) {
                    }
                }
                    //Else if the target page is the account page and the previous is different from the former current page
                    //or it's not, take this case :  user resume the app, go to account page, see esc key handle, close it by pressing on esc key, the back page (firsut before empty page), is removed from the history
                else if ((Constants.SignedInPages.Contains(e.Page) && navController.History.Previous.PageName != "Bradatro.Views;component/EmptyPage.xaml") ||
                         (navController.History.Previous != null &&
                         navController.History.Previous.PageName != "Bradatro.Views;component/EmptyPage.xaml" &&
                         ((NavigationRequest)e.NavigationEventArgs.ExtraData).PageName == "Bradatro.Views;component/Account/AccountPage.xaml")) {
                    // Removes exactly one previous entry. Both conditions exclude an empty-page
                    // previous entry, so that entry is kept.
                    navController.RemovePrevious();
                }
            };
            // Navigation starts on the hidden empty page before any mode is applied. The
            // NavigatedTo handler is attached first so that it also sees this navigation.
            this.Services().Navigation.NavigateTo(ApplicationPages.Empty);

            // The mode's locator is stored before ApplyMode runs, so services resolved during
            // ApplyMode already come from the new mode.
            _applicationMode
                .Do(mode => _currentModeServiceLocator = mode.ServiceLocator)
                .Do(ApplyMode)
                .Subscribe(
                    _ => { },
                    e => {
                        _log.Fatal("Application mode subscription failed. App will now stay closed !", e);
                        // If the mode stream fails, the shell falls back to the empty page, which
                        // hides the window.
                        this.Services().Navigation.NavigateTo(ApplicationPages.Empty);
                    })
                .DisposeWith(Subscriptions);

            // The pipe service is resolved through the overridden ServiceLocator. Each value
            // received on the pipe is logged as a selected file and passed to the manual upload
            // navigation.
            ServiceLocator.GetInstance<INamedPipeService>().HostNamedPipe("BradatroPipe")
                .Subscribe(e => {
                    _log.Info("Selected file from send to bradatro shell extension " + e);
                    this.Services().Navigation.NavigateToManualUpload(e);
                }, e => {
                }).DisposeWith(Subscriptions);

            // Subscribes to the mode stream a second time to manage the account subscriptions of
            // signed-in modes.
            RegisterDisposables();

            //showing loading part
            _statusViewModel = new StatusAggregatorViewModel(e => {
            }, this.Services().Schedulers);
            //bring Application To Front on Send To Bradatro
            this.Services().ApplicationControl.RequestBringToFront.Do(_ => {
                // A bring-to-front request opens the manual upload page. Because that page is not
                // empty, ShowUponNavigation also asks for the window to be restored.
                this.Services().Navigation.NavigateTo(ApplicationPages.ManualUpload);
            })
                .Subscribe(_ => { }, _ => _log.Error("Could not show the main application window"))
                .DisposeWith(Subscriptions);

            ShowUponNavigation();
        }

        private void RegisterDisposables() {
            // A serial disposable, so each mode change disposes the previous account subscription
            // before a new one is attached.
            var loggedInSubscriptions = new SerialDisposable().DisposeWith(Subscriptions);

            _applicationMode.Do(applicationMode => {
                // When signed out, the picture resets to the default avatar and the account
                // subscription is dropped. Every other mode subscribes to account updates.
                if (applicationMode.Mode == ApplicationMode.AppMode.SignedOut) {
                    ProfilePicture = (@"/Assets/Icons/avatar.png");
                    loggedInSubscriptions.Disposable = Disposable.Empty;
                } else
                    loggedInSubscriptions.Disposable = new CompositeDisposable {
                        HandleUserInfos()
                    };
            })
            .Subscribe(_ => _log.Info("Application mode changed, live update subscriptions updated!"),
                       e => _log.Error("Live update subscriptions update subscription failed", e))
            .DisposeWith(Subscriptions);
        }

        /// <summary>
        /// Select assigns ProfilePicture as a side effect for every account value received.
        /// DistinctUntilChanged sits after it, so it only filters what is emitted, not those
        /// assignments.
        /// </summary>
        private IDisposable HandleUserInfos() {
            return
                this.Services().AccountMonitor.Account
                .Select(user => ProfilePicture = user.ProfilePicture)
                .DistinctUntilChanged()
                .Subscribe(_ => { }, e => _log.Error("Could not retreive user details: {0}".InvariantCultureFormat(e)));
        }

        /// <summary>
        /// Every navigation whose target is not the empty page asks the application control for a
        /// restore, so opening a page from outside the window brings it back.
        /// </summary>
        private void ShowUponNavigation() {
            var nav = this.Services().Navigation;
            nav.OnNavigating
                .Where(p => p.Target != ApplicationPages.Empty)
                .Do(_ => this.Services().ApplicationControl.RequestRestore())
                .Subscribe(
                    _ => { },
                    e => this.Log().Error("Could not monitor the navigation event", e)
                )
                .DisposeWith(Subscriptions);
        }

        /// <summary>
        /// Once a mode has been applied, services resolved through this view model come from that
        /// mode's locator. The setter writes the base value, which is read only while no mode has
        /// arrived.
        /// </summary>
        public override IServiceLocator ServiceLocator {
            get { return _currentModeServiceLocator ?? base.ServiceLocator; }
            set { base.ServiceLocator = value; }
        }

        /// <summary>
        /// Sets the page list and flags, replaces the guards, and only then navigates to the
        /// redirect page, so the redirect itself passes through the new guard.
        /// </summary>
        private void ApplyMode(ApplicationMode applicationMode) {
            this.Log().InfoFormat("Apply mode {0}", applicationMode.Mode);

            IEnumerable<ApplicationPages> allowedPages;
            switch (applicationMode.Mode) {
                case ApplicationMode.AppMode.SignedOut:
                    Pages = Constants.SignedOutPages;
                    // The login page, and About, which the tray offers to anyone, are allowed while
                    // signed out even though they are not in the visible page list.
                    allowedPages = Constants.SignedOutPages.Concat(ApplicationPages.BradatroLogin).Concat(ApplicationPages.About);
                    IsNavigationEnabled = false;
                    IsBackNavigationEnabled = false;
                    break;

                case ApplicationMode.AppMode.Wizard:
                    Pages = Constants.WizardPages;
                    allowedPages = Constants.WizardPages;
                    IsNavigationEnabled = false;
                    IsBackNavigationEnabled = true;
                    break;

                case ApplicationMode.AppMode.SignedIn:
                    Pages = Constants.SignedInPages;
                    // Account, the pages the tray opens (About, Quality, Privacy) and the first-use
                    // pages are reachable when signed in but are not shown in Pages.
                    allowedPages = Constants.SignedInPages.Concat(new[] { ApplicationPages.Account, ApplicationPages.About, ApplicationPages.Quality, ApplicationPages.Privacy }).Concat(Constants.FirstUxPages);
                    IsNavigationEnabled = true;
                    IsBackNavigationEnabled = false;
                    break;

                // An unknown mode leaves both page lists empty, so the guard cancels every
                // non-empty target.
                default:
                    _log.ErrorFormat("Unknown application mode {0}", applicationMode);
                    Pages = new ApplicationPages[] { };
                    allowedPages = new ApplicationPages[] { };
                    IsBackNavigationEnabled = false;
                    IsNavigationEnabled = false;
                    break;
            }
            this.Log().InfoFormat("Go to {0}", applicationMode.RedirectPage);
            // Assigning here disposes the previous mode's guard and Back subscriptions before the
            // new ones take effect.
            _applyModeSubscription.Disposable = new CompositeDisposable {
                EnsureNavigation(allowedPages),
                HandleCanGoBack(allowedPages),
            };

            this.Services().Navigation.NavigateTo(applicationMode.RedirectPage);
        }

        private IDisposable EnsureNavigation(IEnumerable<ApplicationPages> allowedPages) {
            return
                this.Services()
                .Navigation
                .OnNavigating
                .Do(args => {
                    // Leaving a visible page brings the window to front; navigation that starts
                    // from the hidden empty page does not.
                    if (args.Source != ApplicationPages.Empty) {
                        this.Services().ApplicationControl.BringToFront();
                    }
                })
                .Where(args => !args.Cancel)
                .Do(args => {
                    // The empty page is never blocked, so the shell can hide in any mode. For
                    // example, when signed out on the login page, a request for Account is
                    // cancelled and the view stays on login. If the source page is not allowed
                    // either, such as a page left from the previous mode, the first allowed page
                    // is opened instead.
                    if (args.Target != ApplicationPages.Empty && !allowedPages.Contains(args.Target)) {
                        args.Cancel = true;
                        if (!allowedPages.Contains(args.Source)) {
                            this.Services().Navigation.NavigateTo(allowedPages.First());
                        }
                    }
                })
                .Subscribe(
                    _ => { },
                    e => {
                        _log.Error("Failed to ensure navigation ofr the current application mode!", e);
                    }
                );
        }

        private IDisposable HandleCanGoBack(IEnumerable<ApplicationPages> allowedPages) {
            // Converts pages to page names so they can be compared with the PageName of
            // PreviousRequest.
            var applicationPages = allowedPages.Select(page => this.Services().Navigation.CreateNavigationRequest(page).PageName).ToArray();
            var initialState =
                this.Services()
                .Navigation
                .ObserveNavigated()
                .Select(args => {
                    //gett the previous page on navigation
                    var previousPage = this.Services().Navigation.PreviousRequest;
                    // True only when the previous request is one of this mode's allowed pages, so
                    // Back never leads to the empty page or to another mode's page.
                    return previousPage != null && applicationPages.Contains(previousPage.PageName);
                });
            return
                initialState
                        .StartWith(ThreadPoolScheduler, default(bool))
                        .CombineLatest(this.Services().Navigation.CanGoBack, (backIsNotEmptyPage, canGoBack) => {
                            //if back is too empty page then disable back navigation
                            return backIsNotEmptyPage && canGoBack;
                        })
                        .Finally(() => _canGoBack.OnNext(false))
                        .Subscribe(_canGoBack);
        }

        public bool IsVisible {
            get { return GetValue(() => false); }
            private set { SetValue(value); }
        }

        public bool IsBackNavigationEnabled {
            get { return GetValue(() => false); }
            private set { SetValue(value); }
        }

        public bool IsNavigationEnabled {
            get { return GetValue(() => false); }
            private set { SetValue(value); }
        }

        /// <summary>
        /// Backing field for IsFirstUx, which raises its change notification by hand instead of
        /// using GetValue and SetValue.
        /// </summary>
        private bool _isFirstUx;

        public bool IsFirstUx {
            get { return _isFirstUx; }
            set {
                _isFirstUx = value;
                OnPropertyChanged("IsFirstUx");
            }
        }

        public StatusAggregatorViewModel LoadingStatus {
            get { return _statusViewModel; }
        }

        public TrayViewModel Tray { get; set; }

        /// <summary>
        /// Enabled state comes from _canGoBack, which is false until the current mode's back feed
        /// says otherwise.
        /// </summary>
        public ICommand Back {
            get {
                return this.CommandProvider().Get("Back", b => b
                    .CanExecute(_canGoBack)
                    .Execute(_ => this.Services().Navigation.GoBack())
                    .Error(err => _log.Error("Failed to navigate back", err))
                    );
            }
        }
        /// <summary>
        /// Shows the popup with the current mode's locator; failures are only logged.
        /// </summary>
        void ShowPopup()
        {

            this.Services().StandartWindowAsyncMessage.Show(ServiceLocator)                
                .Subscribe(__=>{},e=>this.Log().Error("Could not subscribe to education popup",e));
        }
        public ICommand Close {
            get {
                return this.CommandProvider().GetAsync("Close", b => b
                    .Execute(_ => {
                        // Resolved from the current mode's locator. If the result is null or not
                        // an ISettingsService, the shell hides and the popup is shown on every
                        // close.
                        var settingsService = _currentModeServiceLocator.GetInstance(typeof(ISettingsService)) as ISettingsService;
                        if (settingsService == null)
                        {
                            this.Services().Navigation.NavigateTo(ApplicationPages.Empty);
                            ShowPopup();
                            return AsyncValue.Return(Unit.Default, ThreadPoolScheduler);
                        }
                        return
                            settingsService.GetValue("PopupShowed", () => false)
                            .Take(1, ThreadPoolScheduler)
                            .SelectMany(setting => {
                                this.Services().Navigation.NavigateTo(ApplicationPages.Empty);
                                return !setting ?
                                    settingsService.SetValue("PopupShowed", true).Do(__=>ShowPopup()) :
                                    AsyncValue.Return(Unit.Default, ThreadPoolScheduler);
                            })
                            .SelectValueUnit();
                    })
                    .Error(err => _log.Error("Failed to reduce application", err))
                    );
            }
        }

        public ICommand Normalize {
            get {
                return this.CommandProvider()
                    .Get("Normalize", b => b
                        .Execute(_ => {
                            // Returns the main window from maximized or minimized to its normal
                            // size.
                            Application.Current.MainWindow.WindowState = WindowState.Normal;
                        })
                        .Error(err => _log.Error("Failed to reduce application", err))
                    );
            }
        }

        public ICommand Maximize {
            get {
                return this.CommandProvider().Get("Maximize", b => b
                    .Execute(_ => Application.Current.MainWindow.WindowState = WindowState.Maximized)
                    .Error(err => _log.Error("Failed to maximize application", err))
                    );
            }
        }

        public ICommand Account {
            get {
                // Built by a helper from the non-null identity stream and the Account page;
                // SignedIn mode allows Account even though it is not in Pages.
                return this.GetNavigateToCommand("Account", this.Services().Authentication.Identity.SelectNotNull(), ApplicationPages.Account, "Account");
            }
        }

        public string ProfilePicture {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string UserName {
            // On first read, the value defaults to the current identity's user name.
            get { return GetValue(() => this.Services().Authentication.CurrentIdentity.Username); }
            set { SetValue(value); }
        }

        public ICommand NavigateTo {
            get {
                return this.CommandProvider()
                    .Get<ApplicationPages>("NavigateTo", b => b
                        .CanExecute(this.ObservePropertiesWithInitialValue("IsNavigationEnabled").Select(_ => IsNavigationEnabled))
                        .Execute(page => this.Services().Navigation.NavigateTo(page))
                        .Error(e => _log.Error("Failed navigation", e))
                        );
            }
        }

        /// <summary>
        /// Set by the NavigatedTo handler to the page just reached.
        /// </summary>
        public ApplicationPages SelectedPage {
            get { return GetValue<ApplicationPages>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The visible page list set by ApplyMode. The allowed set can be larger, for example About
        /// while signed out.
        /// </summary>
        public IEnumerable<ApplicationPages> Pages {
            get { return GetValue<IEnumerable<ApplicationPages>>(); }
            set { SetValue(value); }
        }
    }
}
