// The program as Bradatro.App.Module.Init joins it, without WPF, shared by every test (one collection, so the tests
// run one at a time: the app keeps process-wide statics such as ServiceLocator.Current and the log manager).
// The stand-in web service runs for the whole run; the databases live in a temporary application-data folder.
//
// A test file for a group of the program's jobs:
//
//   [Collection(AppCollection.Name)]
//   public class PreferencesJobs
//   {
//       readonly AppFixture _app;
//       public PreferencesJobs(AppFixture app) { _app = app; app.ClearRecorded(); }   // each test starts unrecorded
//
//       [SkippableFact]
//       public void Chosen_folder_is_stored()
//       {
//           _app.RequireDatabase();                                   // skipped where there is no native SQLite (arm64)
//           using (var user = _app.SignInNewUser())                   // its own stand-in account, signed in, with the
//           {                                                         // per-user child container (user.Container)
//               var vm = _app.Show(new PreferencesViewModel(), user.Container);   // injected, page loaded
//               vm.SaveCommand.Execute(null);
//               AppFixture.Eventually(() => ..., "the folder is stored");
//               var rows = AppFixture.Await(user.Container.Resolve<IUnitOfWorkFactory>()
//                   .ExecuteQuery<SynchronizedPath, SynchronizedPath[]>(q => q.ToArray(), _app.Schedulers.ThreadPool));
//               var albums = _app.Server.Albums(user.Username);        // control API: Account, SetAccount, Albums,
//           }                                                         // Media, Tracking, SetVersion, CreateAccount
//       }
//   }
//
// What the product shows is recorded: _app.Messages (message boxes), _app.Popups (prompts), _app.Windows ("Standard"),
// _app.Notifications (balloons), _app.Status (status line), _app.Navigation (pages); each has Items and WaitFor, the
// messaging ones an Answer a test may set (how the user closes it). _app.Schedulers.Errors holds what failed on the
// thread pool, and each test class's Dispose asserts it empty; _app.LogFile is the program's log (its log4net.config,
// read from the test folder). Tests that need no database use [Fact].
// Under Mono, tests/PresentationFramework supplies the few WPF names these doubles' contracts carry (see WpfNames.cs).
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using ApplicationFramework.Contracts;
using ApplicationFramework.Presentation.FileSelection;
using ApplicationFramework.Serialization;
using ApplicationFramework.Services;
using ApplicationFramework.Services.ApplicationControl;
using ApplicationFramework.Storage;
using ApplicationFramework.Storage.Service;
using Bradatro.Business.Contracts;
using Bradatro.Business.Services.Browser;
using Bradatro.Business.Services.Version;
using Bradatro.Presentation;
using CommonServiceLocator;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Patterns.Serialization;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Navigation;
using velneNex.Umbrella.Services.Diagnostics;
using velneNex.Umbrella.Services.Messaging;
using velneNex.Umbrella.Unity;
using velneNex.Umbrella.Web.Cache;
using velneNex.Umbrella.Web.Query;
using Xunit;
using IAsyncMessagingService = ApplicationFramework.Contracts.Messaging.IAsyncMessagingService;
using IAuthenticationService = Bradatro.Client.Contracts.IAuthenticationService;

// Every test shares the app's statics: none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bradatro.Tests
{
    [CollectionDefinition(Name)]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
        public const string Name = "App";
    }

    public sealed class AppFixture : IDisposable
    {
        readonly string _temp = Path.Combine(Path.GetTempPath(), "Bradatro.Tests." + Guid.NewGuid().ToString("N"));
        readonly IServiceLocator _rootLocator;

        public AppFixture()
        {
            // Mono's SpecialFolder.ApplicationData; the product caches it on first use, so it is set before anything.
            AppData = Path.Combine(_temp, "appdata");
            Directory.CreateDirectory(AppData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            if (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) != AppData)
                throw new InvalidOperationException("The application-data folder could not be moved to " + AppData);

            EntityFrameworkOnMono.Patch();
            DatabaseSkipReason = ProbeNativeSqlite();

            Server = new StandIn(Path.Combine(_temp, "uploads"));
            try
            {
                _rootLocator = BuildRoot();
            }
            catch
            {
                Server.Dispose();
                throw;
            }
        }

        IServiceLocator BuildRoot()
        {
            // Module.Init: root container, schedulers, loggers, core services, then the layer modules (Views is WPF).
            Root.AddNewExtension<UnityExtension>();
            var locator = new NullableUnityServiceLocator(Root);
            UseLocator(locator);
            Root.RegisterInstance<ISchedulers>(Schedulers);
            // _log = _container.RegisterLoggers(), run from the program's folder, where it reads log4net.config.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var module = typeof(App.Module);
            module.GetField("_log", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, module.GetMethod("RegisterLoggers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Root }));
            RegisterCoreServices(Root);

            DAL.Module.InitializeCore(Root, ApplicationFramework.Services.BackgroundTransfer.Module.GetDalConfigurations());
            Presentation.Module.InitializeCore(Root);
            Client.Module.InitializeCore(Root);
            Business.Module.InitializeCore(Root);
            return locator;
        }

        public IUnityContainer Root { get; } = new UnityContainer();

        public TestSchedulers Schedulers { get; } = new TestSchedulers();

        public StandIn Server { get; }

        /// <summary>The temporary application-data folder (databases under Bradatro/ and Bradatro/&lt;user&gt;/).</summary>
        public string AppData { get; }

        /// <summary>Where the program's log4net.config writes the log.</summary>
        public string LogFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "Bradatro.log");

        public TestMessaging Messages { get; } = new TestMessaging();
        public TestAsyncMessaging Popups { get; } = new TestAsyncMessaging();
        public TestAsyncMessaging Windows { get; } = new TestAsyncMessaging();
        public TestAsyncMessaging Notifications { get; } = new TestAsyncMessaging();
        public TestAsyncMessaging Status { get; } = new TestAsyncMessaging();
        public TestNavigation Navigation { get; } = new TestNavigation();

        /// <summary>Forgets what the doubles recorded and the answers tests gave them.</summary>
        public void ClearRecorded()
        {
            Messages.Clear();
            Popups.Clear();
            Windows.Clear();
            Notifications.Clear();
            Status.Clear();
            Navigation.Clear();
            Navigation.CurrentRequest = null;
            while (Schedulers.Errors.TryDequeue(out _))
            {
            }
            Quits = BringsToFront = 0;
        }

        /// <summary>Calls of IApplicationControlService.Quit and BringToFront; ShowRequest stands for App.ShowRequest.</summary>
        public int Quits;
        public int BringsToFront;
        public Subject<Unit> ShowRequest { get; } = new Subject<Unit>();

        public IAuthenticationService Authentication => Root.Resolve<IAuthenticationService>();

        /// <summary>Null where the database stand-in runs; else why database tests are skipped.</summary>
        public string DatabaseSkipReason { get; }

        public void RequireDatabase() => Skip.If(DatabaseSkipReason != null, DatabaseSkipReason);

        /// <summary>
        /// A new stand-in account (settings as for StandIn.SetAccount), signed in through the authentication service,
        /// and its per-user child container, which becomes the current service locator as for the signed-in mode.
        /// Disposing signs out and disposes the container.
        /// </summary>
        public UserSession SignInNewUser(params (string Name, object Value)[] accountSettings)
        {
            var (username, password) = Server.CreateAccount(accountSettings);
            if (!Await(Authentication.SignIn(username, password)))
                throw new InvalidOperationException("The stand-in refused " + username);
            return new UserSession(this, username, password, CreateChildContainer(username));
        }

        /// <summary>The per-user container as Module.CreateAndConfigureChildContainer makes it.</summary>
        public IUnityContainer CreateChildContainer(string username)
        {
            var container = Root.CreateChildContainer();
            container.AddNewExtension<UnityExtension>();
            container.RegisterType<IQueryBuilderFactory, QueryBuilderFactory>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new NullableUnityServiceLocator(container)));

            DAL.Module.InitializeChild(container, username, ApplicationFramework.Services.BackgroundTransfer.Module.GetDalConfigurations());
            Presentation.Module.InitializeChild(container, username);
            Client.Module.InitializeChild(container, username);
            Business.Module.InitializeChild(container, username);
            return container;
        }

        /// <summary>As BradatroDesktopApplication.SetServiceLocator does when the mode changes.</summary>
        public void UseLocator(IServiceLocator locator)
        {
            ServiceLocator.SetLocatorProvider(() => locator);
            Performance.Service = new PerformanceCountersService();
            Performance.IsEnabled = false;
        }

        internal void UseRootLocator() => UseLocator(_rootLocator);

        /// <summary>Injects the view model from the container, as the view-model registry does, and loads its page.</summary>
        public T Show<T>(T viewModel, IUnityContainer container) where T : ViewModelBase
        {
            viewModel.ServiceLocator = new NullableUnityServiceLocator(container);
            var view = new TestView();
            viewModel.View = view;
            view.Load();
            return viewModel;
        }

        /// <summary>The last value of an observable (IAsyncValue), failing after the timeout.</summary>
        public static T Await<T>(IObservable<T> source, int seconds = 30) => source.Timeout(TimeSpan.FromSeconds(seconds)).Wait();

        /// <summary>Waits until the condition holds, failing with what was awaited.</summary>
        public static void Eventually(Func<bool> condition, string what, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("Not within " + seconds + " s: " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>Module.RegisterCoreServices and RegisterViewServices, with the WPF-bound parts as test doubles.</summary>
        void RegisterCoreServices(IUnityContainer container)
        {
            container.RegisterInstance<INavigationController<ApplicationPages>>(Navigation);
            container.RegisterInstance<IExtendedNavigationController<ApplicationPages>>(Navigation);
            container.RegisterInstance<IApplicationControlService>(new ApplicationControlService(
                () => Interlocked.Increment(ref Quits),
                () => Interlocked.Increment(ref BringsToFront),
                () => { },
                ShowRequest));
            container.RegisterType<IStorageService, StorageService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDriveDetectorService, DriveDetectorService>(new ContainerControlledLifetimeManager());
            container.RegisterInstance<INamedPipeService>(new NamedPipeService(container.Resolve<ISchedulers>()));
            container.RegisterType<ISerializer, JSonSerializer>("JSon", new ContainerControlledLifetimeManager());
            container.RegisterType<ICacheService, NullCache>();
            container.RegisterType<ICacheService, WeakReferenceMemoryCache>("MemoryCache", new ContainerControlledLifetimeManager(), new InjectionConstructor(container.Resolve<ISchedulers>().ThreadPool));
            container.RegisterType<IQueryBuilderFactory, QueryBuilderFactory>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new NullableUnityServiceLocator(container)));
            container.RegisterInstance<System.Reactive.Concurrency.IScheduler>("DBAccess", container.Resolve<ISchedulers>().CreateEventLoop(errorCallback: null, schedulerName: "DBAccess"));
            container.RegisterType<IFileSelectionService, FileSelectionService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IEmailService, EmailService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IBrowserService, BrowserService>(new ContainerControlledLifetimeManager());
            container.RegisterInstance<IMessagingService>(Messages);
            container.RegisterType<IVersionService, VersionService>(new ContainerControlledLifetimeManager());
            container.RegisterInstance<IAsyncMessagingService>(Popups);
            container.RegisterInstance<IAsyncMessagingService>("Standard", Windows);
            container.RegisterInstance<IAsyncMessagingService>("Notification", Notifications);
            container.RegisterInstance<IAsyncMessagingService>("Status", Status);
        }

        /// <summary>The database stand-in needs SQLite's native library, shipped for linux-x64 only.</summary>
        static string ProbeNativeSqlite()
        {
            try
            {
                using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=:memory:"))
                    connection.Open();
                return null;
            }
            catch (Exception e) when (e is DllNotFoundException || e is BadImageFormatException || e is EntryPointNotFoundException || e is TypeInitializationException)
            {
                return "No native SQLite for " + RuntimeInformation.ProcessArchitecture + " (the database stand-in runs on linux-x64): database test skipped.";
            }
        }

        public void Dispose()
        {
            Root.Dispose();
            Server.Dispose();
            Schedulers.Dispose();
            log4net.LogManager.Shutdown();
            try
            {
                Directory.Delete(_temp, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>A signed-in stand-in account and its per-user child container.</summary>
    public sealed class UserSession : IDisposable
    {
        readonly AppFixture _app;

        internal UserSession(AppFixture app, string username, string password, IUnityContainer container)
        {
            _app = app;
            Username = username;
            Password = password;
            Container = container;
            app.UseLocator(new NullableUnityServiceLocator(container));
        }

        public string Username { get; }
        public string Password { get; }
        public IUnityContainer Container { get; }

        public void Dispose()
        {
            AppFixture.Await(_app.Authentication.SignOut());
            Container.Dispose();
            _app.UseRootLocator();
        }
    }
}
