/*
 * Tests run the shell, its tray and the user's services against the shared AppFixture, and check
 * what comes out through recorded navigations, windows, notifications, browser addresses, server
 * data and log text. Frame replaces the navigation frame and records each completed navigation on
 * the dispatcher. ShellWindow publishes one application mode to a ShellViewModel over a child
 * container holding that Frame, and its constructor returns only after the frame has reached the
 * mode's redirect page. Helpers write photos, start manual uploads, send lines through the named
 * pipe and read settings and tracked events. The constructor clears the fixture's recordings
 * before each test, and Dispose fails the test if the thread pool logged any error.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Windows.Navigation;
using ApplicationFramework.Contracts.Analytics;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Services.Analytics;
using ApplicationFramework.Services.Messaging;
using ApplicationFramework.Storage;
using Bradatro.Business.Contracts;
using Bradatro.Business.Contracts.Synchronization;
using Bradatro.Business.Services;
using Bradatro.Business.Services.Contracts;
using Bradatro.Presentation;
using Bradatro.Presentation.ManualUpload;
using Bradatro.Presentation.Shell;
using Bradatro.Views;
using Microsoft.Reactive.Testing;
using Newtonsoft.Json.Linq;
using Unity;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Presentation.Navigation;
using velneNex.Umbrella.Unity;
using Xunit;
using UploadMode = Bradatro.Business.Constants.UploadMode;

namespace Bradatro.Tests
{
    /// <summary>
    /// Paths handed over the pipe open manual upload, the shell window commands, upload session balloons, tray
    /// commands, network monitoring, the community feed balloon, analytics reaching the tracking service and errors
    /// reaching the log, and the rules they rest on.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ShellJobs : IDisposable
    {
        /// <summary>
        /// Shared by every test in the collection, so the constructor clears its recordings before
        /// each test runs.
        /// </summary>
        readonly AppFixture _app;

        public ShellJobs(AppFixture app)
        {
            _app = app;
            app.ClearRecorded();
        }

        /// <summary>What failed on the thread pool, which the product only logs, fails the test.</summary>
        public void Dispose() => Assert.Empty(_app.Schedulers.Errors);

        /// <summary>
        /// The navigation frame as NavigationController drives it, without WPF: each navigation runs on the
        /// dispatcher, is announced on OnNavigating (where the shell may cancel it), builds its page (Building), and
        /// only then becomes the current request with its entity, announced on Navigated, as WPF orders it.
        /// </summary>
        sealed class Frame : Recorder<Frame.Visit>, IExtendedNavigationController<ApplicationPages>
        {
            /// <summary>
            /// One entry per navigation that completed; ToString gives failure messages such as
            /// "Account" or "Account (entity)".
            /// </summary>
            public sealed class Visit
            {
                public ApplicationPages Page;
                public object Entity;
                public override string ToString() => Page + (Entity == null ? "" : " (" + Entity + ")");
            }

            /// <summary>
            /// The shell subscribes here and may set Cancel on the frame arguments to refuse a
            /// page.
            /// </summary>
            readonly Subject<NavigatingEventArgs<ApplicationPages>> _onNavigating = new Subject<NavigatingEventArgs<ApplicationPages>>();

            /// <summary>
            /// NavigateTo only queues work on this scheduler and returns at once, so tests wait on
            /// recorded visits rather than on the call.
            /// </summary>
            public Frame(IScheduler dispatcher) => Scheduler = dispatcher;

            /// <summary>
            /// The page of the last completed navigation, written on the dispatcher and polled by
            /// tests through Eventually.
            /// </summary>
            public ApplicationPages Page { get; private set; }

            /// <summary>
            /// Completed navigations in order; refused pages never appear here because a cancelled
            /// navigation returns before Add.
            /// </summary>
            public ApplicationPages[] Pages => Items.Select(v => v.Page).ToArray();

            /// <summary>What a page does as WPF builds it, between Navigating and Navigated.</summary>
            public Action<ApplicationPages> Building = _ => { };

            /// <summary>
            /// The queued work announces, lets the shell cancel, builds the page, moves
            /// CurrentRequest into PreviousRequest, sets Page, raises Navigated and only then
            /// records the visit.
            /// </summary>
            public void NavigateTo(ApplicationPages name, BackStrategy backStrategy, object entity, params KeyValuePair<string, string>[] parameters) =>
                Scheduler.Schedule(() =>
                {
                    // Under Mono the tests' stand-in for WPF gives this class a public constructor.
                    var frameArgs = (NavigatingCancelEventArgs)Activator.CreateInstance(typeof(NavigatingCancelEventArgs), true);
                    // Page is still the page being left here, so subscribers see the move from the
                    // old page to name.
                    _onNavigating.OnNext(new NavigatingEventArgs<ApplicationPages>(frameArgs, Page, name));
                    // A cancelled navigation changes nothing: Page, both requests and the recorded
                    // visits stay as they were.
                    if (frameArgs.Cancel)
                        return;
                    // Runs before CurrentRequest and Page change, which is where ManualUploadPage
                    // hooks in to create the page model.
                    Building(name);
                    // Null on the very first navigation, since CurrentRequest starts out null.
                    PreviousRequest = CurrentRequest;
                    CurrentRequest = CreateNavigationRequest(name, entity, parameters);
                    Page = name;
                    // Raised before Add, so a test waiting on the recorded visit resumes only
                    // after every Navigated handler has run.
                    Navigated?.Invoke(this, EventArgs.Empty);
                    Add(new Visit { Page = name, Entity = entity });
                });

            /// <summary>
            /// Forwards with KeepBackStackIntact; the entity reaches both the request and the
            /// recorded visit.
            /// </summary>
            public void NavigateTo(ApplicationPages name, object entity = null, params KeyValuePair<string, string>[] parameters) => NavigateTo(name, BackStrategy.KeepBackStackIntact, entity, parameters);

            public NavigationRequest CurrentRequest { get; private set; }

            public NavigationRequest PreviousRequest { get; private set; }

            public NavigationRequest CreateNavigationRequest(ApplicationPages name, params KeyValuePair<string, string>[] parameters) => CreateNavigationRequest(name, null, parameters);

            public NavigationRequest CreateNavigationRequest(ApplicationPages name, object entity, params KeyValuePair<string, string>[] parameters)
            {
                // The request is named by the enum's text, for example "AlbumList" for
                // ApplicationPages.AlbumList.
                var request = new NavigationRequest(name.ToString(), null, parameters);
                request.SetEntity(entity);
                return request;
            }

            public IObservable<NavigatingEventArgs<ApplicationPages>> OnNavigating => _onNavigating;

            IScheduler Scheduler { get; }

            /// <summary>
            /// Back navigation is never offered, so anything that waits for it to become true never
            /// sees it.
            /// </summary>
            public IObservable<bool> CanGoBack => Observable.Return(false);

            public void Register(ApplicationPages name, string pageUri) { }
            public IEnumerable<PageRegistration<ApplicationPages>> Registrations => new PageRegistration<ApplicationPages>[0];
            /// <summary>
            /// The Uri overloads and the two observables below throw, so any product path that uses
            /// them makes the test fail at once.
            /// </summary>
            public void NavigateTo(Uri uri) => throw new NotSupportedException();
            public void NavigateTo(Uri uri, object entity, params KeyValuePair<string, string>[] parameters) => throw new NotSupportedException();
            public IObservable<NavigatingToEventArgs<ApplicationPages>> ObserveNavigating => throw new NotSupportedException();
            public IObservable<NavigatedToEventArgs<ApplicationPages>> ObserveNavigated => throw new NotSupportedException();
            public void GoBack() { }
            /// <summary>
            /// Both RemovePrevious forms do nothing; the public one reports false.
            /// </summary>
            void INavigationController<ApplicationPages>.RemovePrevious() { }
            public bool RemovePrevious() => false;
            public IObservable<Unit> AsPageLeftHistory(NavigationRequest navigationRequest) => Observable.Never<Unit>();
            public IObservable<Unit> AsPageLeftHistory(ApplicationPages page) => Observable.Never<Unit>();
            /// <summary>
            /// No history is kept beyond the recorded visits.
            /// </summary>
            public NavigationHistory History => null;
            /// <summary>
            /// The only event this frame raises, once per completed navigation.
            /// </summary>
            public event EventHandler<EventArgs> Navigated;
#pragma warning disable 67
            // Never raised: the shell's NavigatedTo handler reads NavigationEventArgs.ExtraData, which only WPF has,
            // so Back (enabled from NavigatedTo) stays disabled here.
            public event EventHandler<NavigatedToEventArgs<ApplicationPages>> NavigatedTo;
            public event EventHandler<EventArgs> Navigating;
            public event EventHandler<EventArgs> NavigationFailed;
            public event EventHandler<EventArgs> FragmentNavigation;
            public event EventHandler<EventArgs> NavigationStopped;
#pragma warning restore 67
        }

        /// <summary>
        /// The shell and its tray as BradatroDesktopApplication.SetupNavigationWindow makes them, in one application
        /// mode over the mode's container, with a frame of their own.
        /// </summary>
        sealed class ShellWindow : IDisposable
        {
            /// <summary>
            /// Holds the single mode this shell runs in and replays it to whoever subscribes later.
            /// </summary>
            readonly ReplaySubject<ApplicationMode> _modes;

            public ShellWindow(AppFixture app, IUnityContainer modeContainer, ApplicationMode.AppMode mode, ApplicationPages redirectPage)
            {
                // Buffer of one on the thread pool, so a late subscriber still gets the mode,
                // delivered on a pool thread.
                _modes = new ReplaySubject<ApplicationMode>(1, app.Schedulers.ThreadPool);
                Frame = new Frame(app.Schedulers.Dispatcher);
                // A child container keeps the Frame registration out of the mode's container; it
                // is disposed with the window.
                Container = modeContainer.CreateChildContainer();
                Container.RegisterInstance<IExtendedNavigationController<ApplicationPages>>(Frame);
                // Published before the view model exists; the replay is what lets ShellViewModel
                // still receive it.
                _modes.OnNext(new ApplicationMode(mode, new NullableUnityServiceLocator(Container), redirectPage));
                ViewModel = app.Show(new ShellViewModel(_modes), Container);
                // Construction blocks until the frame records the redirect page, so each test
                // starts after the shell has acted on the mode.
                Frame.WaitFor(v => v.Page == redirectPage);
            }

            public Frame Frame { get; }
            public IUnityContainer Container { get; }
            public ShellViewModel ViewModel { get; }
            public TrayViewModel Tray => ViewModel.Tray;

            /// <summary>
            /// The view model goes first, then the mode subject, and the container that services
            /// were resolved from goes last.
            /// </summary>
            public void Dispose()
            {
                ViewModel.Dispose();
                _modes.Dispose();
                Container.Dispose();
            }
        }

        ShellWindow SignedInShell(UserSession user)
        {
            // BradatroDesktopApplication.InitializeApp reads the user's settings before it publishes the mode.
            user.Container.Resolve<ISettingsService>().HasGoneThroughIntroFlow();
            // Signed-in shells run over the user's container and are redirected to the album list.
            return new ShellWindow(_app, user.Container, ApplicationMode.AppMode.LoggedIn, ApplicationPages.AlbumList);
        }

        ShellWindow SignedOutShell()
        {
            // BradatroDesktopApplication.Start restores the stored login (none here) before it sets up the window.
            Assert.False(AppFixture.Await(_app.Authentication.RestoreIdentity()));
            // The signed-out shell runs over the fixture's root container, with the login page as
            // its redirect.
            return new ShellWindow(_app, _app.Root, ApplicationMode.AppMode.LoggedOut, ApplicationPages.LoginPage);
        }

        /// <summary>Stands for the browser: records the addresses the product opens instead of starting a process.</summary>
        sealed class RecordingBrowser : IBrowserService
        {
            /// <summary>
            /// Blocking so the test thread can wait for an address that the product opens on
            /// another thread.
            /// </summary>
            public readonly BlockingCollection<Uri> Opened = new BlockingCollection<Uri>();

            /// <summary>
            /// Records the address and returns an already completed value; no process is started.
            /// </summary>
            public IAsyncValue<Unit> NavigateTo(Uri url, IScheduler scheduler)
            {
                Opened.Add(url);
                return AsyncValue.Return(Unit.Default);
            }

            /// <summary>The next address opened, with its query (the site-login redirect) unescaped.</summary>
            public string Next()
            {
                // Waits at most 20 seconds and fails with the message when nothing arrives.
                Assert.True(Opened.TryTake(out var url, TimeSpan.FromSeconds(20)), "nothing was opened in the browser");
                // Unescaping lets assertions match the redirect literally; for example %3A in the
                // query becomes ':' and %2F becomes '/'.
                return Uri.UnescapeDataString(url.ToString());
            }
        }

        /// <summary>
        /// Registered into the user's container, so only resolutions made after this call receive
        /// the recorder.
        /// </summary>
        static RecordingBrowser UseRecordingBrowser(UserSession user)
        {
            var browser = new RecordingBrowser();
            user.Container.RegisterInstance<IBrowserService>(browser);
            return browser;
        }

        /// <summary>
        /// The app's schedulers with the thread pool's clock running 600 times faster (five minutes pass in half a
        /// second), for a view model whose own timers a test cannot wait for.
        /// </summary>
        sealed class QuickClock : ISchedulers
        {
            /// <summary>
            /// Everything except the thread pool is passed through unchanged.
            /// </summary>
            readonly ISchedulers _schedulers;

            public QuickClock(ISchedulers schedulers)
            {
                _schedulers = schedulers;
                ThreadPool = new Fast(schedulers.ThreadPool);
            }

            public IScheduler ThreadPool { get; }
            public IScheduler Dispatcher => _schedulers.Dispatcher;
            public IScheduler Immediate => _schedulers.Immediate;
            /// <summary>
            /// Event loops are not sped up; only ThreadPool is wrapped.
            /// </summary>
            public DisposableScheduler CreateEventLoop(Action<Exception> errorCallback = null, string schedulerName = null) => _schedulers.CreateEventLoop(errorCallback, schedulerName);

            sealed class Fast : IScheduler
            {
                readonly IScheduler _scheduler;

                public Fast(IScheduler scheduler) => _scheduler = scheduler;

                /// <summary>
                /// Now is real time and is not scaled; only delays shrink.
                /// </summary>
                public DateTimeOffset Now => _scheduler.Now;

                /// <summary>
                /// Passes itself rather than the inner scheduler to the action, so work the action
                /// schedules again is sped up as well.
                /// </summary>
                public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) =>
                    _scheduler.Schedule(state, (_, s) => action(this, s));

                public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action) =>
                    _scheduler.Schedule(state, TimeSpan.FromTicks(dueTime.Ticks / 600), (_, s) => action(this, s));

                public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) =>
                    Schedule(state, dueTime - Now, action);
            }
        }

        /// <summary>What a second start of the app does with its command-line paths (App.SendToRunningInstance).</summary>
        static void SendThroughPipe(string line)
        {
            // Connects on the local machine (".") to the pipe named BradatroPipe, writing only.
            using (var pipe = new NamedPipeClientStream(".", "BradatroPipe", PipeDirection.Out))
            {
                // Waits up to 30 seconds for the running instance to listen; Connect throws
                // TimeoutException if it never does.
                pipe.Connect((int)TimeSpan.FromSeconds(30).TotalMilliseconds);
                // Disposing the writer flushes the line before the pipe is closed, so the whole
                // line reaches the reader.
                using (var writer = new StreamWriter(pipe))
                    writer.WriteLine(line);
            }
        }

        /// <summary>
        /// The manual upload page the shell opens next, its model attached as the page attaches it (ViewModelAttachment)
        /// when the frame builds it; the call returned waits until the page lists that many paths and gives them.
        /// </summary>
        Func<int, string[]> ManualUploadPage(ShellWindow shell)
        {
            // Written on the dispatcher when the page is built and read by the test thread inside
            // Eventually.
            ManualUploadViewModel page = null;
            shell.Frame.Building = p =>
            {
                // Only a navigation to ManualUpload creates the model; every other page is built
                // without one.
                if (p == ApplicationPages.ManualUpload)
                    shell.Frame.WhenNavigated(() => page = _app.Show(new ManualUploadViewModel(), shell.Container));
            };
            return listed =>
            {
                // Waits for at least listed items; the caller then compares the exact array, so
                // extra items still fail the test.
                AppFixture.Eventually(() => page != null && page.UploadItems.Count >= listed, listed + " items are listed");
                // The page model is disposed once its paths are read, so the returned function is
                // meant to be called once.
                using (page)
                    return page.UploadItems.Select(i => i.OriginalItem.Path).ToArray();
            };
        }

        /// <summary>
        /// Written as the content of every photo the tests create.
        /// </summary>
        static readonly byte[] Jpg = { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, 0, 1, 0, 1, 1, 1, 0x11, 0, 0xFF, 0xD9 };

        /// <summary>A photo in a folder of its own under the test's application-data folder.</summary>
        string Photo(string name)
        {
            // Eight hex characters of a new Guid name the folder, so two photos with the same name
            // get different paths.
            var folder = Path.Combine(_app.AppData, "photos-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, Jpg);
            return path;
        }

        /// <summary>
        /// A manual upload of one file into the machine album, started as the manual upload page starts it
        /// (SynchronizationService.Synchronize), with the upload queue running.
        /// </summary>
        void Upload(UserSession user, string path)
        {
            var container = user.Container;
            // Creates the default auto-upload album first, because AutoUploadTargetAlbum is read
            // below.
            AppFixture.Await(container.Resolve<IApplicationStartupService>().CreateDefaultAutoUploadAlbum());
            // Starts the transfer queue; without it the job would stay queued.
            AppFixture.Await(container.Resolve<IBackgroundTransferService>().Start(_app.Schedulers.ThreadPool));
            var synchronization = container.Resolve<ISynchronizationService>();
            var items = AppFixture.Await(container.Resolve<IStorageService>().GetItems(new[] { path }));
            var album = new FolderDescriptor(null, true, container.Resolve<IAlbumServiceWrapper>().AutoUploadTargetAlbum);
            // Single throws unless exactly one job is built for the one file.
            var job = AppFixture.Await(synchronization.BuildSynchronizationJob(items, album, UploadMode.ManualUpload)).Single();
            AppFixture.Await(synchronization.Synchronize(job));
        }

        /// <summary>
        /// Events the test server recorded for that user, each as a JObject.
        /// </summary>
        JObject[] Tracked(string username) => _app.Server.Tracking(username).Cast<JObject>().ToArray();

        /// <summary>
        /// Takes the first value only; an absent setting gives default(T), so false for bool and
        /// null for string.
        /// </summary>
        T Setting<T>(UserSession user, string name) =>
            AppFixture.Await(user.Container.Resolve<ISettingsService>().GetValue(name, () => default(T)).Take(1));

        [SkippableFact]
        public void Paths_sent_through_the_pipe_open_manual_upload_with_them()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            using (var shell = SignedInShell(user))
            using (new DispatcherOnMono(_app.Schedulers.Dispatcher))
            {
                var page = ManualUploadPage(shell);
                var photos = new[] { Photo("a.jpg"), Photo("b.jpg"), Photo("summer trip.jpg") };
                // Split at spaces, rejoined where a path has one; blank pieces are skipped.
                SendThroughPipe("  " + photos[0] + "   " + photos[1] + " " + photos[2] + " ");

                shell.Frame.WaitFor(v => v.Page == ApplicationPages.ManualUpload);
                // Blocks until the page lists three items, then compares them in order with the
                // paths sent.
                Assert.Equal(photos, page(3));
            }
        }

        [SkippableFact]
        public void Close_hides_the_window_to_the_tray_and_explains_it_the_first_time()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            using (var shell = SignedInShell(user))
            {
                var window = shell.ViewModel;
                // Signed-in commands are enabled asynchronously once the mode is applied, so the
                // test polls before executing.
                AppFixture.Eventually(() => window.NavigateTo.CanExecute(ApplicationPages.Preferences), "the page menu is enabled when signed in");
                window.NavigateTo.Execute(ApplicationPages.Preferences);
                shell.Frame.WaitFor(v => v.Page == ApplicationPages.Preferences);

                window.Close.Execute(null);
                // Closing does not end the shell; the frame moves to the Empty page.
                AppFixture.Eventually(() => shell.Frame.Page == ApplicationPages.Empty, "the window is hidden");
                _app.Windows.WaitFor(w => w is ImagePopupViewModel);
                // The first close also stores PopupShowed, which is what stops the popup next
                // time.
                Assert.True(Setting<bool>(user, "PopupShowed"));

                // The next close hides the window without the popup.
                window.NavigateTo.Execute(ApplicationPages.Preferences);
                AppFixture.Eventually(() => shell.Frame.Page == ApplicationPages.Preferences, "the window is shown");
                window.Close.Execute(null);
                AppFixture.Eventually(() => shell.Frame.Page == ApplicationPages.Empty, "the window is hidden again");
                // Still one popup since the constructor cleared the recordings: the second close
                // added none.
                Assert.Single(_app.Windows.Items.OfType<ImagePopupViewModel>());
            }
        }

        [SkippableFact]
        public void An_upload_session_shows_its_start_and_completion_in_the_tray()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                // Held in the queue until resumed, so the tray sees it waiting.
                var uploads = user.Container.Resolve<IUploadManagerService>();
                AppFixture.Await(user.Container.Resolve<IBackgroundTransferService>().Start(_app.Schedulers.ThreadPool));
                // Paused before the shell exists, so the upload waits in the queue and the tray
                // can report it.
                AppFixture.Await(uploads.Pause(_app.Schedulers.ThreadPool));
                using (var shell = SignedInShell(user))
                {
                    Upload(user, Photo("harbour.jpg"));

                    _app.Notifications.WaitForText("Upload started");
                    AppFixture.Eventually(() => shell.Tray.ActivityState == ActivityStateEnum.Uploading, "the tray shows the upload");
                    AppFixture.Await(uploads.Resume(_app.Schedulers.ThreadPool));

                    _app.Notifications.WaitForText("Completed. Click to view results.");
                    // Exactly one media item on the server after the queue resumed.
                    Assert.Single(_app.Server.Media(user.Username));
                    AppFixture.Eventually(() => shell.Tray.ActivityState == ActivityStateEnum.Idle, "the tray is idle again");
                }
            }
        }

        [SkippableFact]
        public void Tray_commands_reach_their_services()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                var transfers = user.Container.Resolve<IBackgroundTransferService>();
                AppFixture.Await(transfers.Start(_app.Schedulers.ThreadPool));
                using (var shell = SignedInShell(user))
                {
                    var tray = shell.Tray;
                    AppFixture.Eventually(() => !tray.NavigateToLogin.CanExecute(null), "login is disabled when signed in");
                    Assert.True(tray.NavigateToPreferences.CanExecute(null) && tray.NavigateToManualUpload.CanExecute(null) && tray.NavigateToAccount.CanExecute(null));
                    tray.NavigateToPreferences.Execute(null);
                    shell.Frame.WaitFor(v => v.Page == ApplicationPages.Preferences);
                    // Each tray command must lead to its own page; each WaitFor blocks until that
                    // page is recorded.
                    foreach (var page in new[] { Tuple.Create(tray.NavigateToAbout, ApplicationPages.About), Tuple.Create(tray.NavigateToQuality, ApplicationPages.Quality), Tuple.Create(tray.NavigateToPrivacy, ApplicationPages.Privacy) })
                    {
                        page.Item1.Execute(null);
                        shell.Frame.WaitFor(v => v.Page == page.Item2);
                    }

                    // Tray.BringToFront asks WPF whether the window is visible; what it leads to is the shell's answer to
                    // a request to come forward (App.ShowRequest): the manual upload page, brought to the front.
                    var broughtForward = _app.BringsToFront;
                    _app.ShowRequest.OnNext(Unit.Default);
                    shell.Frame.WaitFor(v => v.Page == ApplicationPages.ManualUpload);
                    Assert.True(_app.BringsToFront > broughtForward);

                    // With the transfer service started, only pause is offered; resume is not.
                    AppFixture.Eventually(() => tray.Pause.CanExecute(null) && !tray.Resume.CanExecute(null), "pause is offered while uploading");
                    tray.Pause.Execute(null);
                    AppFixture.Await(transfers.State.Where(s => s == ServiceState.Paused).Take(1));
                    // The paused state is also stored in the user's settings.
                    Assert.Equal(ServiceState.Paused, Setting<ServiceState>(user, "BackgroundTransfer.TransferState"));
                    AppFixture.Eventually(() => tray.Resume.CanExecute(null) && !tray.Pause.CanExecute(null), "resume is offered while paused");
                    tray.Resume.Execute(null);
                    AppFixture.Await(transfers.State.Where(s => s == ServiceState.Working).Take(1));
                    // Resume goes on to read the account; it ends before the user signs out.
                    AppFixture.Eventually(() => !((IAsyncCommand2)tray.Resume).IsExecuting, "the resume is done");

                    tray.Quit.Execute(null);
                    // Quit is counted by the fixture; exactly one quit is expected.
                    Assert.Equal(1, _app.Quits);
                }
            }
        }

        [SkippableFact]
        public void Signed_out_tray_and_shell_offer_only_the_login()
        {
            _app.RequireDatabase();
            using (var shell = SignedOutShell())
            {
                var tray = shell.Tray;
                // All five signed-in tray commands must be disabled together; polled because the
                // mode is applied asynchronously.
                AppFixture.Eventually(() => !(tray.NavigateToPreferences.CanExecute(null) || tray.NavigateToManualUpload.CanExecute(null) || tray.NavigateToUploadProgress.CanExecute(null)
                    || tray.NavigateToAccount.CanExecute(null) || tray.NavigateCommunityLink.CanExecute(null)), "the signed-in pages are disabled");
                Assert.True(tray.NavigateToLogin.CanExecute(null));
                Assert.False(shell.ViewModel.NavigateTo.CanExecute(ApplicationPages.Preferences));
                // The shell has moved on from the LoginPage redirect to BradatroLogin.
                Assert.Equal(ApplicationPages.BradatroLogin, shell.Frame.Page);
            }
        }

        [SkippableFact]
        public void Go_pro_is_offered_below_the_pro_levels_and_opens_the_signed_pricing_page()
        {
            _app.RequireDatabase();
            // The test server gives this user a Free account level.
            using (var user = _app.SignInNewUser(("account_level", "Free")))
            using (var shell = SignedInShell(user))
            {
                var browser = UseRecordingBrowser(user);
                AppFixture.Eventually(() => shell.Tray.NavigateToGoProLink.CanExecute(null), "go pro is offered to a free account");
                shell.Tray.NavigateToGoProLink.Execute(null);
                var opened = browser.Next();
                Assert.Contains("/sitelogin?", opened);
                // The pricing address is passed as the site-login redirect, so the page is opened
                // already signed in.
                Assert.Contains("redirecturl=http://bradatro.com/pricing?utm_source=windtu&utm_medium=pricing", opened);

                // One click opens one page, whatever the identity does afterwards.
                AppFixture.Await(_app.Authentication.SignOut());
                // Waits two seconds to show that nothing else was opened after the one click.
                Assert.False(browser.Opened.TryTake(out _, TimeSpan.FromSeconds(2)), "a page was opened again after sign-out");
            }
            using (var user = _app.SignInNewUser(("account_level", "Pro")))
            using (var shell = SignedInShell(user))
            {
                // Fetches the Pro account's details; until they arrive, go pro could still be
                // offered.
                shell.Tray.UserDetails.Fetch.Execute(null);
                AppFixture.Eventually(() => !shell.Tray.NavigateToGoProLink.CanExecute(null), "go pro is not offered to a pro account");
            }
        }

        [SkippableFact]
        public void Network_monitor_finds_the_server_reachable()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                var monitor = user.Container.Resolve<INetworkMonitoringService>();
                // Asks the server directly and expects it to be reachable.
                Assert.True(AppFixture.Await(monitor.TestServerConnection()));
                // The server is asked only while the system reports a network (else the answer is false at once).
                Assert.Equal(NetworkInterface.GetIsNetworkAvailable(), AppFixture.Await(monitor.MonitorConnection().Take(1)));
            }
        }

        [SkippableFact]
        public void Activity_after_an_upload_shows_a_recent_activity_balloon_that_opens_the_activity_page()
        {
            _app.RequireDatabase();
            string followed;
            // The followed account uploads first and is disposed before the follower signs in.
            using (var friend = _app.SignInNewUser())
            {
                followed = friend.Username;
                Upload(friend, Photo("sunset.jpg"));
                AppFixture.Eventually(() => _app.Server.Media(followed).Count == 1, "the followed account's photo is uploaded");
            }
            // The follower's account is created already following the uploader.
            using (var user = _app.SignInNewUser(("following", followed)))
            {
                var browser = UseRecordingBrowser(user);

                // The tray polls the feed every five minutes on its own clock.
                var clock = user.Container.CreateChildContainer();
                clock.RegisterInstance<ISchedulers>(new QuickClock(_app.Schedulers));
                // A fixed signed-in mode whose locator is the user's container, not the
                // quick-clock child container.
                var modes = new BehaviorSubject<ApplicationMode>(new ApplicationMode(ApplicationMode.AppMode.LoggedIn, new NullableUnityServiceLocator(user.Container), ApplicationPages.AlbumList));
                using (clock)
                using (var tray = _app.Show(new TrayViewModel(modes), clock))
                {
                    var balloon = (NotificationViewModel)_app.Notifications.WaitFor(n => n is NotificationViewModel b && b.Title == "Recent Activity");
                    Assert.Equal("Click to see your activity page", balloon.Text);
                    // One new activity from the followed account.
                    Assert.Equal(1, tray.ActivityFeedCount);
                    var startKey = Setting<string>(user, "ActivityRollup.StartKey");
                    // The stored start key is the seq of the followed account's only photo.
                    Assert.Equal((string)_app.Server.Media(followed)[0]["seq"], startKey);

                    balloon.ClickCommand.Execute(null);
                    Assert.Contains("redirecturl=http://bradatro.com/Home/" + user.Username + "?", browser.Next());
                    // After the click the count drops to zero and SinceId catches up with the
                    // start key.
                    AppFixture.Eventually(() => tray.ActivityFeedCount == 0 && Setting<string>(user, "ActivityRollup.SinceId") == startKey, "the activity is marked as seen");
                }
            }
        }

        [SkippableFact]
        public void An_upload_is_counted_at_the_tracking_service_after_the_two_minute_buffer()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                // Business.Module.RegisterAnalytics's buffer, on a clock the test drives: the fixture's schedulers are
                // the real thread pool.
                var clock = new TestScheduler();
                // Both scheduler arguments are the test clock, and the buffer forwards to the
                // named remote analytics service.
                var buffer = new AnalyticsBufferedStorageService(clock, clock, user.Container.Resolve<IAnalyticsService>("Analytics.RemoteAnalytics"));
                // Services resolved after this registration log through the buffer.
                user.Container.RegisterInstance<IAnalyticsService>(buffer);

                Upload(user, Photo("forest.jpg"));
                // 119 seconds, just under the two-minute buffer.
                clock.AdvanceBy(TimeSpan.FromSeconds(119).Ticks);
                // Gives pool threads time to send anything that was sent early, so the empty check
                // means something.
                System.Threading.Thread.Sleep(500);
                Assert.Empty(Tracked(user.Username));

                // Now 121 seconds, past two minutes, so the buffered count is sent.
                clock.AdvanceBy(TimeSpan.FromSeconds(2).Ticks);
                AppFixture.Eventually(() => Tracked(user.Username).Length > 0, "the count reaches the tracking service");
                var tracked = Tracked(user.Username).Single();
                // One manual upload of one file gives a single event with increment 1.
                Assert.Equal(("win_dtu_manual_filesselected", 1), ((string)tracked["action"], (int)tracked["increment"]));
            }
        }

        [Fact]
        public void An_unhandled_error_is_written_to_the_log()
        {
            // A unique message, so the log match cannot come from a line written by another test.
            var error = new InvalidOperationException("Disk was removed " + Guid.NewGuid().ToString("N"));
            // The AppDomain.UnhandledException handler that Module.Init hooks, with the loggers the fixture registered
            // through Module.RegisterLoggers.
            var handler = typeof(App.Module).GetNestedTypes(BindingFlags.NonPublic)
                .SelectMany(type => type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                .Single(m => m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(object), typeof(UnhandledExceptionEventArgs) }));
            // The handler is an instance method, so it is invoked on the object its type keeps in
            // the public static field named <>9.
            var closure = handler.DeclaringType.GetField("<>9", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            // Raised as not terminating, with the current AppDomain as sender.
            handler.Invoke(closure, new object[] { AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(error, false) });

            // The log line carries the level, the logger name, the [CRITICAL] marker and the
            // exception's text.
            AppFixture.Eventually(() => File.Exists(_app.LogFile) && File.ReadAllText(_app.LogFile).Contains("ERROR Bradatro.App.Module - [CRITICAL] UnhandledException " + error),
                "the error is in the log");
        }

        [SkippableFact]
        public void Shell_refuses_pages_outside_the_mode_and_sends_a_hidden_window_to_the_first_page_of_the_mode()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            using (var shell = SignedInShell(user))
            {
                // A refused page leaves the shown page in place.
                shell.Frame.NavigateTo(ApplicationPages.WizardQuality);
                shell.Frame.NavigateTo(ApplicationPages.Account);
                shell.Frame.WaitFor(v => v.Page == ApplicationPages.Account);

                // From the hidden window, a refused page opens the mode's first page instead.
                shell.ViewModel.Close.Execute(null);
                AppFixture.Eventually(() => shell.Frame.Page == ApplicationPages.Empty, "the window is hidden");
                // From the hidden window the refused page leads to Preferences instead.
                shell.Frame.NavigateTo(ApplicationPages.WizardQuality);
                shell.Frame.WaitFor(v => v.Page == ApplicationPages.Preferences);

                // WizardQuality appears nowhere; both refusals left no visit behind.
                Assert.Equal(new[] { ApplicationPages.Empty, ApplicationPages.UploadProgress, ApplicationPages.Account, ApplicationPages.Empty, ApplicationPages.Preferences },
                    shell.Frame.Pages);
            }
        }

        [SkippableFact]
        public void Analytics_names_are_matched_to_tracking_actions_ignoring_case_and_unknown_ones_are_dropped()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                var remote = user.Container.Resolve<IAnalyticsService>("Analytics.RemoteAnalytics");
                // An unknown action name is dropped and never reaches the server.
                AppFixture.Await(remote.LogAction(new AnalyticsEntry(remote, "win_dtu_no_such_action").Param("increment", 2)));
                // Upper-case names still match; only the increment parameter is expected on the
                // server.
                AppFixture.Await(remote.LogAction(new AnalyticsEntry(remote, "WIN_DTU_Auto_On").Param("INCREMENT", 3).Param("folders", 4)));

                // Single shows that only the known action was tracked.
                var tracked = Tracked(user.Username).Single();
                Assert.Equal(("win_dtu_auto_on", 3), ((string)tracked["action"], (int)tracked["increment"]));
                // Folders is dropped and INCREMENT arrives as increment.
                Assert.Equal(new[] { "increment" }, ((JObject)tracked["parameters"]).Properties().Select(p => p.Name));
            }
        }
    }
}
