/*
 * Drives the desktop application's lifecycle around the signed-in user. Start restores any saved
 * identity, builds the shell and tray on the UI dispatcher, then reacts to each distinct identity
 * by tearing down the previous identity's subscriptions and producing a new ApplicationMode. A
 * null identity yields a logged-out mode on the root container. A real identity gets a per-user
 * child container from the factory, and its settings, startup and background services are resolved
 * from that container. Each resulting mode sets the global service locator, updates the shell's
 * logged-in flag and is pushed into a one-item ReplaySubject read by the shell view model.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using ApplicationFramework.Contracts;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Contracts.Messaging;
using ApplicationFramework.Services.ApplicationControl;
using ApplicationFramework.Services.Messaging;
using CommonServiceLocator;
using Unity;
using Bradatro.Business.Contracts;
using Bradatro.Business.Contracts.Synchronization;
using Bradatro.Business.Services.Contracts;
using Bradatro.Client.Contracts;
using Bradatro.Entities;
using Bradatro.Presentation;
using Bradatro.Presentation.Shell;
using Bradatro.Views;
using Bradatro.Views.Tray;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Patterns;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Services;
using velneNex.Umbrella.Services.Contract.Diagnostics;
using velneNex.Umbrella.Services.Diagnostics;
using velneNex.Umbrella.Services.Messaging;
using velneNex.Umbrella.Unity;
using System.Reactive;
using ILog = velneNex.Umbrella.Logging.ILog;
using IAsyncMessagingService = ApplicationFramework.Contracts.Messaging.IAsyncMessagingService;

namespace Bradatro.App
{
    public class BradatroDesktopApplication : IDisposable
    {
        /// <summary>
        /// Static logger for the declaring type, used next to the this.Log() extension calls below.
        /// </summary>
        private static readonly ILog _log = velneNex.Umbrella.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Owns what lives as long as the application: the mode subject, the shell view model and
        /// the identity pipeline subscribed in Start.
        /// </summary>
        private readonly CompositeDisposable _applicationSubscriptions = new CompositeDisposable();
        private readonly Application _application;
        private readonly Action<IUnityContainer> _registerViewServices;
        private readonly IUnityContainer _rootContainer;
        private readonly ISchedulers _schedulers;
        /// <summary>
        /// Replays only the latest mode (buffer size 1) on the thread pool, so the shell view model
        /// created in SetupNavigationWindow still sees the current mode if it subscribes after the
        /// mode was pushed.
        /// </summary>
        private readonly ReplaySubject<ApplicationMode> _applicationMode;
        /// <summary>
        /// Builds a child container from a username; InitializeApp passes identity.Username and
        /// ties the container's lifetime to that identity's subscriptions.
        /// </summary>
        private readonly Func<string, IUnityContainer> _childContainerFactory;
        /// <summary>
        /// Holds the current identity's CompositeDisposable; assigning a new one disposes the
        /// previous set, which stops that user's services and disposes their child container.
        /// </summary>
        private readonly SerialDisposable _currentModeSubscriptions = new SerialDisposable();
        /// <summary>
        /// Last mode recorded by NotifyAfterInitialSetup, which only ever assigns FirstUx; until
        /// then it holds the enum's default value. ApplicationModeRedirectPage compares against it.
        /// </summary>
        private ApplicationMode.AppMode _previousAppMode;
        /// <summary>
        /// The per-identity subscription set that background services were last started for;
        /// compared by reference so each identity's set starts services at most once.
        /// </summary>
        private CompositeDisposable _servicesStartedFor;

        /// <summary>
        /// Resolves ISchedulers from the root container, and the mode subject is disposed with the
        /// application subscriptions.
        /// </summary>
        public BradatroDesktopApplication(Application application, Action<IUnityContainer> registerViewServices, IUnityContainer rootContainer, Func<string, IUnityContainer> childContainerFactory)
        {
            _application = application;
            _registerViewServices = registerViewServices;
            _rootContainer = rootContainer;

            _applicationMode = new ReplaySubject<ApplicationMode>(1, rootContainer.Resolve<ISchedulers>().ThreadPool).DisposeWith(_applicationSubscriptions);

            _schedulers = rootContainer.Resolve<ISchedulers>();
            _childContainerFactory = childContainerFactory;

            // The shell exists from construction, but Tray stays null until RestoreIdentity emits
            // and SetupNavigationWindow runs.
            Shell = new Shell();
        }

        public Shell Shell { get; private set; }
        public Tray Tray { get; private set; }

        /// <summary>
        /// The whole pipeline is added to the application subscriptions, so it runs until Dispose.
        /// Shell setup and view-service registration happen once, after the restore emits, and
        /// before the first identity is handled, so the views exist when the first mode arrives.
        /// </summary>
        public void Start()
        {
            var auth = _rootContainer.Resolve<IAuthenticationService>();

            _applicationSubscriptions.Add(auth.RestoreIdentity()
                // This observeon is here because it is the only one in the whole flow - i.e. the only one
                // that ensures that things subscribe on the UI thread. Only should this change, we would have the
                // same problem that SubscribeOnUIThread solved. This is simple and acccurate.
                                .ObserveOn(_schedulers.Dispatcher)
                                .Do(_ =>
                                        {
                                            // The root container serves as the locator until a
                                            // mode supplies its own.
                                            SetupNavigationWindow(new NullableUnityServiceLocator(_rootContainer));
                                        })
                                .Do(_ =>
                                        {
                                            _registerViewServices.Invoke(_rootContainer);
                                        })
                                .SelectMany(_ => auth.Identity)
                                .DistinctUntilChanged()
                                .SelectManyDisposePrevious(identity =>
                                                                {
                                                                    _log.InfoFormat("Identity changed, new user : {0}", identity.SelectOrDefault(i => i.Username, "-- NONE --"));
                                                                    // Fresh set for this identity's resources; the child
                                                                    // container, service starts and network watches
                                                                    // below are all added to it.
                                                                    var currentModeSubscriptions = new CompositeDisposable();

                                                                    try
                                                                    {
                                                                        // Assigning here disposes the previous identity's
                                                                        // set. If that disposal throws, the user is told,
                                                                        // and the shell is forced to quit on the dispatcher.
                                                                        _currentModeSubscriptions.Disposable = currentModeSubscriptions;
                                                                    }
                                                                    catch (Exception e)
                                                                    {
                                                                        this.Log().Fatal("Application was not able to properly dispose of all services", e);
                                                                        _rootContainer.Resolve<IMessagingService>().Show("The Bradatro Backup application was not able to properly sign out and will now shutdown.\nPlease restart the application.", "Bradatro Backup", MessageBoxButton.OK);
                                                                        _schedulers.Dispatcher.Schedule(() =>
                                                                        {
                                                                            Shell.ForceQuit();
                                                                        });
                                                                    }

                                                                    // A null identity means no user: the logged-out mode
                                                                    // uses the root container and the login page, and no
                                                                    // child container is created.
                                                                    if(identity == null)
                                                                    {
                                                                        StartLoggedOutServices().DisposeWith(currentModeSubscriptions);

                                                                        return AsyncValue.DeferredStart(() => new ApplicationMode(ApplicationMode.AppMode.LoggedOut, new NullableUnityServiceLocator(_rootContainer), ApplicationPages.LoginPage), _schedulers.ThreadPool);
                                                                    }

                                                                    // A signed-in identity goes through InitializeApp,
                                                                    // which can emit further modes when the user's
                                                                    // settings change.
                                                                    return InitializeApp(identity, currentModeSubscriptions);
                                                                })
                                .Do(applicationMode =>
                                                    {
                                                        // Order of the side effects: the locator is set
                                                        // first, so anything resolved through ServiceLocator
                                                        // sees the new mode's container. The shell flag is
                                                        // set next, then the subject feeding the shell view
                                                        // model.
                                                        SetServiceLocator(applicationMode.ServiceLocator);
                                                    })
                                .Do(HandleApplicationMode)
                                .Do(_applicationMode)
                                .Subscribe(mode =>
                                            {
                                                 _log.InfoFormat("User logged in / out or complete wizard. Start up process beginned! Going to mode {0}", mode);

                                            },
                                            e => _log.Fatal("User logged in / out or complete wizard, but start up process failed!", e),
                                            () => _log.Fatal("Identity subscription complete. If user now logged in / out, app will probably crash!")));
        }

        /// <summary>
        /// Builds a signed-in user's mode stream. Example trace: the settings report the intro flow
        /// done and manual upload false, so the mode becomes LoggedIn and the redirect page is
        /// chosen. CreateDefaultAutoUploadAlbum then runs, and its outcome decides whether
        /// background services start before the mode is emitted.
        /// </summary>
        private IObservable<ApplicationMode> InitializeApp(BradatroLogin identity, CompositeDisposable currentModeSubscriptions)
        {
            // The child container is disposed with this identity's subscriptions, so signing out
            // releases what was resolved from it.
            var childContainer = _childContainerFactory.Invoke(identity.Username).DisposeWith(currentModeSubscriptions);

            // Captured by the Select lambda below and written back from StartServices's result, so
            // later notifications in this stream see services as already started.
            var servicesStarted = false;

            var startupService = childContainer.Resolve<IApplicationStartupService>();
            var notificationService = childContainer.Resolve<IAsyncMessagingService>("Notification");
            var settingsService = childContainer.Resolve<ISettingsService>();

            // Read once up front; used only to choose between the login-completed page and the
            // first intro page.
            var hasDoneFirstUx = settingsService.HasGoneThroughIntroFlow();

            return
                settingsService
                    .GetValue("FirstUx.HasGoneThroughIntroFlow", () => false)
                    .Do(c => this.Log().InfoFormat("Wizard, 1st UX completed {0}", c))
                    .Select(isCompleted => isCompleted ? ApplicationMode.AppMode.LoggedIn : ApplicationMode.AppMode.LoggedIn)
                    .DistinctUntilChanged()
                    .Do(mode => NotifyAfterInitialSetup(childContainer, mode))
                    .SelectMany(mode =>
                        settingsService
                            .GetValue("Wizard.ManualUpload", () => false)
                            .Select(switchToManualUpload => new {ApplicationMode = mode, ShouldSwitchToManualUpload = switchToManualUpload}))
                    .Select(wizardSettings =>
                                new ApplicationMode(
                                    wizardSettings.ApplicationMode,
                                    new NullableUnityServiceLocator(childContainer),
                                    ApplicationModeRedirectPage(wizardSettings.ApplicationMode, wizardSettings.ShouldSwitchToManualUpload, hasDoneFirstUx)))
                    .SelectMany(mode =>
                       startupService.
                            CreateDefaultAutoUploadAlbum().
                            Materialize().
                            Select(message =>
                                        {
                                            this.Log().InfoFormat("Start services");

                                            var result = StartServices(notificationService, mode, servicesStarted, message, currentModeSubscriptions, childContainer);

                                            servicesStarted = result.Item1;

                                            return result.Item2;
                                        }).
                            Dematerialize().
                            Select(_ => mode));
        }

        private void HandleApplicationMode(ApplicationMode mode)
        {
             // WizardCompleted also counts as logged in for the shell.
             Shell.IsLoggedIn = mode.Mode == ApplicationMode.AppMode.LoggedIn || mode.Mode == ApplicationMode.AppMode.WizardCompleted;
        }

        /// <summary>
        /// Picks the first page for a mode using _previousAppMode. Example: previous LoggedOut and
        /// mode LoggedIn give LoginCompletedPage when hasDoneFirstUx is true, else the first
        /// FirstUx page. Previous FirstUx, mode LoggedIn and manual upload set give
        /// ManualUploadPage. Any unmatched case falls back to AlbumList.
        /// </summary>
        private ApplicationPages ApplicationModeRedirectPage(ApplicationMode.AppMode mode, bool shouldSwitchToManualUpload, bool hasDoneFirstUx = false)
        {
            // FirstUx always opens the first wizard page, whatever the previous mode.
            if (ApplicationMode.AppMode.FirstUx == mode)
                return Constants.WizardPages.First();

            if (_previousAppMode == ApplicationMode.AppMode.LoggedOut && mode == ApplicationMode.AppMode.LoggedIn)
            {
                return hasDoneFirstUx ? ApplicationPages.LoginCompletedPage : Constants.FirstUxPages.First();
            }
            if (_previousAppMode == ApplicationMode.AppMode.LoggedOut && mode == ApplicationMode.AppMode.WizardCompleted)
            {
                return Constants.FirstUxPages.First();
            }
            if (_previousAppMode == ApplicationMode.AppMode.FirstUx && mode == ApplicationMode.AppMode.LoggedIn)
            {
                if(shouldSwitchToManualUpload)
                    return ApplicationPages.ManualUploadPage;
            }
            return ApplicationPages.AlbumList;
        }

        /// <summary>
        /// Runs in a Do before the redirect page is computed, so ApplicationModeRedirectPage sees
        /// the updated _previousAppMode. On the move from FirstUx to LoggedIn, it shows a
        /// six-second reminder through the service registered as "Notification"; _previousAppMode
        /// is not reset afterwards.
        /// </summary>
        private void NotifyAfterInitialSetup(IUnityContainer childContainer, ApplicationMode.AppMode mode)
        {
           this.Log().InfoFormat("NotifyAfterInitialSetup");

            if (mode == ApplicationMode.AppMode.FirstUx)
            {
                _previousAppMode = mode;
            }

            if (mode == ApplicationMode.AppMode.LoggedIn && _previousAppMode == ApplicationMode.AppMode.FirstUx)
            {
                childContainer.Resolve<IAsyncMessagingService>("Notification")
                             .SerialNotify(TimeSpan.FromSeconds(6),
                                    "Bradatro Backup", "Bradatro Backup is still running in the systray!", _schedulers);
            }
        }

        /// <summary>
        /// Handles one materialized notification of the album creation and returns the updated flag
        /// together with the notification to pass on. OnNext tries to start services. OnError in
        /// FirstUx shows an error, quits on the dispatcher and passes the error on. OnError in
        /// LoggedIn notifies the user, watches the network and swaps the error for OnNext.
        /// Completion, and errors in other modes, pass through unchanged.
        /// </summary>
        private System.Tuple<bool, Notification<Unit>> StartServices(IAsyncMessagingService notificationService, ApplicationMode mode, bool servicesStarted, Notification<Unit> message, CompositeDisposable currentModeSubscriptions, IUnityContainer childContainer)
        {
            if (message.Kind == NotificationKind.OnNext)
            {
                servicesStarted = TryStartBackgroundServices(mode, servicesStarted, notificationService, currentModeSubscriptions, childContainer);
            }
            else if (message.Kind == NotificationKind.OnError)
            {
                if (mode.Mode == ApplicationMode.AppMode.FirstUx)
                {
                    var messaging = childContainer.Resolve<IMessagingService>();

                    messaging.Show("Bradatro Backup is unable to connect.\nThe Application will now shutdown", "Bradatro Backup Application Start up Error", MessageBoxButton.OK);

                    _schedulers.Dispatcher.Schedule(() => childContainer.Resolve<IApplicationControlService>().Quit());
                }
                else if (mode.Mode == ApplicationMode.AppMode.LoggedIn)
                {
                    notificationService
                        .SerialNotify(TimeSpan.FromSeconds(15),
                                    "Bradatro Backup Application Start up", "Bradatro Backup is unable to connect.", _schedulers);

                    servicesStarted = MonitorNetwrokConnection(notificationService, mode, servicesStarted, currentModeSubscriptions, childContainer);

                    // Swapping the error for a value lets the mode still be emitted while the
                    // connection is down.
                    message = Notification.CreateOnNext(Unit.Default);
                }
            }
            return new System.Tuple<bool, Notification<Unit>>(servicesStarted, message);
        }

        /// <summary>
        /// Waits for the first true from MonitorConnection, then starts background services and
        /// announces the connection. Take(1) ends the watch after that first connection, and Retry
        /// resubscribes if monitoring fails before then. The subscription belongs to this identity,
        /// so signing out cancels the wait.
        /// </summary>
        private bool MonitorNetwrokConnection(IAsyncMessagingService notificationService, ApplicationMode mode, bool servicesStarted, CompositeDisposable currentModeSubscriptions, IUnityContainer childContainer)
        {
            var networkMonitoringService = childContainer.Resolve<INetworkMonitoringService>();

            networkMonitoringService
                        .MonitorConnection()
                        .WhereTrue()
                        .Do(connectionMessage =>
                        {
                            servicesStarted = TryStartBackgroundServices(mode, servicesStarted,
                                                                            notificationService, currentModeSubscriptions, childContainer);

                            notificationService
                                    .SerialNotify(TimeSpan.FromSeconds(10),
                                                "Bradatro Backup", "Bradatro Backup is now connected.", _schedulers);
                        })
                        .Take(1, _schedulers.ThreadPool)
                        .Retry()
                        .Subscribe(_ => { },
                                    _ => this.Log().Error("Could not monitor network availability.")).
                        DisposeWith(currentModeSubscriptions);
            // Returns the flag as it is when the method exits. The callback sets it later, so the
            // caller's copy stays false. A second start is prevented by TryStartBackgroundServices,
            // which remembers the identity's subscriptions it started the services for.
            return servicesStarted;
        }

        /// <summary>
        /// Starts services only when this pipeline has not started them, they were not already
        /// started for this identity's subscription set, and the mode is LoggedIn; otherwise it
        /// returns the flag unchanged. Example: the network callback in MonitorNetwrokConnection
        /// may pass false, but if _servicesStartedFor already equals the set, nothing restarts.
        /// </summary>
        private bool TryStartBackgroundServices(ApplicationMode mode, bool servicesStarted, IAsyncMessagingService notificationService, CompositeDisposable currentModeSubscriptions, IUnityContainer childContainer)
        {
            if (!servicesStarted && _servicesStartedFor != currentModeSubscriptions && mode.Mode == ApplicationMode.AppMode.LoggedIn)
            {
                servicesStarted = true;
                // Recorded before starting, so any later call for the same subscription set is
                // refused.
                _servicesStartedFor = currentModeSubscriptions;

                StartBackgroundServices(childContainer).DisposeWith(currentModeSubscriptions);

                var networkMonitoringService = childContainer.Resolve<INetworkMonitoringService>();

                // Skip(1) ignores the first emitted value; each later value shows a five-second
                // lost or connected notice.
                networkMonitoringService.MonitorConnection()
                        .Skip(1)
                        .Do(connected =>
                        {
                            if (!connected)
                            {
                                notificationService
                                    .SerialNotify(TimeSpan.FromSeconds(5),
                                                "Bradatro Backup", "Connection to the Bradatro server has been lost", _schedulers);
                            }
                            else
                            {
                                notificationService
                                    .SerialNotify(TimeSpan.FromSeconds(5),
                                                "Bradatro Backup", "Bradatro Backup is now connected.", _schedulers);
                            }
                        })
                        .Subscribe(_ => { },
                                    _ => this.Log().Error("Error monitoring network connection after application start up"))
                        .DisposeWith(currentModeSubscriptions);
            }
            return servicesStarted;
        }

        private void SetServiceLocator(IServiceLocator serviceLocator)
        {
            // The lambda captures this locator, so ServiceLocator lookups resolve from the latest
            // mode's container. The performance service is also recreated and disabled on every
            // mode change.
            ServiceLocator.SetLocatorProvider(() => serviceLocator);
            Performance.Service = new PerformanceCountersService();
            Performance.IsEnabled = false;
        }

        private void SetupNavigationWindow(IServiceLocator serviceLocator)
        {
            // The view model receives the mode subject and is disposed with the application, not
            // with any identity; the shell and the tray share it.
            var viewModel = new ShellViewModel(_applicationMode)
            {
                ServiceLocator = serviceLocator,
                View = new GenericView(Shell)
            }.DisposeWith(_applicationSubscriptions);

            Shell.DataContext = viewModel;
            Tray = new Tray { DataContext = viewModel };
            _application.MainWindow = Shell;
        }

        /// <summary>
        /// After a five-second delay on the child container's thread pool, starts the
        /// synchronization watcher, synchronization service, upload monitoring and background
        /// transfer. Each Start method is called when the array is built, and Concat only
        /// subscribes to the results in order. The first error stops the rest and shows a message.
        /// The returned handle cancels the scheduled work or the running chain.
        /// </summary>
        private IDisposable StartBackgroundServices(IUnityContainer childContainer)
        {
            var scheduler = childContainer.Resolve<ISchedulers>().ThreadPool;

            return scheduler
                .Schedule(childContainer, TimeSpan.FromSeconds(5), (s, c) =>
                                                                    {
                                                                        var services = new[]
                                                                        {
                            childContainer.Resolve<ISynchronizationWatcher>().Start(s).Select(_ => "Synchronization watcher"),
                            childContainer.Resolve<ISynchronizationService>().Start(s).Select(_ => "Synchronization service"),
                            childContainer.Resolve<IUploadManagerService>().StartMonitoringUploads().Select(_ => "Upload Manager Service"),
                            childContainer.Resolve<IBackgroundTransferService>().Start(s).Select(_ => "Background transfer")
                        };

                                                                        return services
                                                                                .Concat()
                                                                                .Subscribe(name => _log.InfoFormat("{0} started!", name),
                                                                                                        err =>
                                                                                                            {
                                                                                                                _log.Error("Background service start failed", err);
                                                                                                                childContainer
                                                                                                                        .Resolve<IMessagingService>()
                                                                                                                        .Show("Failed to start a background service.\n\nPlease try to restart application.", "Bradatro - Error", MessageBoxButton.OK);
                                                                                                            },
                                                                                                        () => _log.Info("All background services sucessfully starts :)"));
                                                                    });
        }

        /// <summary>
        /// Logged-out mode starts nothing here; the returned disposable is still added to that
        /// mode's set like the signed-in resources.
        /// </summary>
        private IDisposable StartLoggedOutServices()
        {
            return Actions.Null.ToDisposable();
        }

        /// <summary>
        /// Disposes the current identity's resources first, then the application-wide
        /// subscriptions, including the identity pipeline and the mode subject.
        /// </summary>
        public void Dispose()
        {
            _currentModeSubscriptions.Dispose();
            _applicationSubscriptions.Dispose();
        }
    }
}
