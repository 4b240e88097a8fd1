/*
 * Bootstraps the WPF desktop application. Init first attaches process-wide and dispatcher
 * unhandled-exception handlers. It then builds a Unity root container, installs it as the global
 * service locator and registers schedulers and logging. Next it creates the desktop application,
 * registers core services, runs each layer module's core initialisation and finally starts the
 * application. Child containers are built on demand through a factory delegate given to the
 * application. Each child inherits root registrations, gets its own query builder factory and runs
 * per-layer child initialisation. The static fields are shared state, so later steps depend on
 * earlier ones having assigned them.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using ApplicationFramework;
using ApplicationFramework.Contracts;
using ApplicationFramework.Contracts.Messaging;
using ApplicationFramework.Extensions;
using ApplicationFramework.Logging;
using ApplicationFramework.Presentation.FileSelection;
using ApplicationFramework.Serialization;
using ApplicationFramework.Services;
using ApplicationFramework.Services.ApplicationControl;
using ApplicationFramework.Services.BackgroundTransfer;
using ApplicationFramework.Services.Messaging;
using ApplicationFramework.Services.Messaging.PasswordPrompt;
using ApplicationFramework.Services.Messaging.Prompt;
using ApplicationFramework.Services.Messaging.StoragePopup;
using ApplicationFramework.Storage;
using ApplicationFramework.Storage.Service;
using CommonServiceLocator;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Logging.Default;
using velneNex.Umbrella.Patterns.Serialization;
using velneNex.Umbrella.Presentation;
using velneNex.Umbrella.Presentation.Navigation;
using velneNex.Umbrella.Services.Messaging;
using velneNex.Umbrella.Unity;
using velneNex.Umbrella.Web.Cache;
using velneNex.Umbrella.Web.Query;
using Bradatro.Business;
using Bradatro.Business.Contracts;
using Bradatro.Business.Services.Browser;
using Bradatro.Business.Services.Version;
using Bradatro.Client;
using Bradatro.DAL;
using Bradatro.Presentation;
using Bradatro.Views;
using velneNex.Umbrella.Services.Contract.Diagnostics;
using IAsyncMessagingService = ApplicationFramework.Contracts.Messaging.IAsyncMessagingService;
using AsyncMessagingService = ApplicationFramework.Services.Messaging.AsyncMessagingService;

namespace Bradatro.App
{
	public static class Module
	{
		/// <summary>
		/// Root container; ContainerControlledLifetimeManager registrations on it act as
		/// singletons, and the quit callback disposes it.
		/// </summary>
		static IUnityContainer _container;
		/// <summary>
		/// Still unassigned when the exception handlers are attached, which is why the handlers
		/// reach it through Maybe.
		/// </summary>
		static ILog _log;
		/// <summary>
		/// Assigned in Init before RegisterCoreServices runs, because that method and its callbacks
		/// read Shell from it.
		/// </summary>
		static BradatroDesktopApplication _application;

		public static void Init()
		{
			// Catches exceptions from any thread. It shows the error, logs it with a [CRITICAL]
			// prefix, then logs a performance counter report.
			AppDomain.CurrentDomain.UnhandledException += delegate(object s, UnhandledExceptionEventArgs e)
			{
				e.ExceptionObject.Maybe(o => ShowError(e.ExceptionObject as Exception));
				_log.Maybe(
					l =>
					{
						l.ErrorFormat("[CRITICAL] UnhandledException {0}", e.ExceptionObject);

						// Falls back to an empty array, so string.Join below yields an empty
						// string rather than failing when no report is available.
						var report = velneNex.Umbrella.Services.Diagnostics.Performance.Service.SelectOrDefault(p => p.GenerateReport(), new CounterReport[0]);

						// Format index 1 is Name, 0 is NewLine and 2 is Details, so entries A/a
						// and B/b log as "A", "a", "B", "b" on four lines.
						l.Info(string.Join(Environment.NewLine, 
							report
								.Select(r => "{1}{0}{2}".InvariantCultureFormat(Environment.NewLine, r.Name, r.Details))));						
					});
			};

			// Covers exceptions raised on the WPF dispatcher thread; unlike the handler above it
			// logs only the exception message.
			Application.Current.DispatcherUnhandledException += delegate(object s, DispatcherUnhandledExceptionEventArgs e)
			{
				e.Exception.Maybe(ex => ShowError(e.Exception));
				_log.Maybe(
					l =>
					{
						l.ErrorFormat("[CRITICAL] DispatcherUnhandledException : {0} ", e.Exception.Message);

						var report = velneNex.Umbrella.Services.Diagnostics.Performance.Service.SelectOrDefault(p => p.GenerateReport(), new CounterReport[0]);

						l.Info(string.Join(Environment.NewLine,
							report
								.Select(r => "{1}{0}{2}".InvariantCultureFormat(Environment.NewLine, r.Name, r.Details))));
					});
			};

			_container = CreateRootContainer();
			// Registered before anything else because RegisterCoreServices resolves ISchedulers;
			// scheduler errors are routed to ShowError.
			_container.RegisterInstance<ISchedulers>(new GenericSchedulers((Action<Exception>)(e => ShowError(e))));
			// From here on both exception handlers can write to the log.
			_log = _container.RegisterLoggers();

			// The application receives the root container and a factory that builds a fully
			// initialised child container for a given id.
			_application = new BradatroDesktopApplication(Application.Current,
			                                                 RegisterViewServices,
			                                                 _container, childContainerId =>
			                                                                CreateAndConfigureChildContainer(
			                                                                    childContainerId, _container));
			// Must follow the application's construction, since it reads _application.Shell.
			RegisterCoreServices(_container);
			// Layers initialise in the order DAL, Presentation, Views, Client, Business; child
			// containers use the same order.
			DAL.Module.InitializeCore(_container, ApplicationFramework.Services.BackgroundTransfer.Module.GetDalConfigurations());
			// Presentation initialisation is timed under the name "Init.Presention", so it can
			// appear in the performance report.
			velneNex.Umbrella.Services.Diagnostics.Performance.Measure("Init.Presention", () => Presentation.Module.InitializeCore(_container));			
			Views.Module.InitializeCore(_container);			
			Client.Module.InitializeCore(_container);
			Business.Module.InitializeCore(_container);			

			// Started only after every layer has registered its services.
			_application.Start();
		}

		static IUnityContainer CreateRootContainer()
		{
			var container = new UnityContainer();
			
			container.InitContainer();

			// The global locator resolves from the root container, not from any child.
			var serviceLocator = new NullableUnityServiceLocator(container);
			ServiceLocator.SetLocatorProvider(() => serviceLocator);

			return container;
		}

		static void InitContainer(this IUnityContainer container)
		{
			container.AddNewExtension<UnityExtension>();
		}

		static IUnityContainer CreateAndConfigureChildContainer(string childContainerId, IUnityContainer rootContainer)
		{
			_log.InfoFormat("Create child container {0}", childContainerId);

			// Child inherits root registrations; its own registrations override them only inside
			// the child.
			var container = rootContainer.CreateChildContainer();

			// The extension is added to the child as well, since it is a separate container.
			container.InitContainer();

			// Runs before the layer modules so they resolve the child's own query builder factory.
			RegisterChildServices(container, childContainerId);

			DAL.Module.InitializeChild(container, childContainerId, ApplicationFramework.Services.BackgroundTransfer.Module.GetDalConfigurations());
			Presentation.Module.InitializeChild(container, childContainerId);
			Views.Module.InitializeChild(container, childContainerId);
			Client.Module.InitializeChild(container, childContainerId);
			Business.Module.InitializeChild(container, childContainerId);

			return container;
		}

		static void RegisterCoreServices(IUnityContainer container)
		{			
			// Navigation drives the shell frame on the dispatcher scheduler and activates the
			// shell via the callback.
			var navigation = new NavigationController<ApplicationPages>(_application.Shell.Frame,
			            	                                            container.Resolve<ISchedulers>().Dispatcher,
			            	                                            () => _application.Shell.Activate());
			// One instance is registered under both interfaces, so both resolve to the same
			// navigation state.
			container.RegisterInstance<INavigationController<ApplicationPages>>(navigation);
			container.RegisterInstance<IExtendedNavigationController<ApplicationPages>>(navigation);
			// The quit callback tears down in order: shell, application, root container, then WPF
			// shutdown.
			container.RegisterInstance<IApplicationControlService>(new ApplicationControlService(
				() =>
				{
					_application.Shell.ForceQuit();
					_application.Dispose();
					_container.Dispose();

					Application.Current.Shutdown();
				},
				() => _application.Shell.Activate(),
				UnminimizeShell,
				((App)Application.Current).ShowRequest));
			container.RegisterType<IStorageService, StorageService>(new ContainerControlledLifetimeManager());
			container.RegisterType<IDriveDetectorService, DriveDetectorService>(new ContainerControlledLifetimeManager());
			container.RegisterInstance<INamedPipeService>(new NamedPipeService(container.Resolve<ISchedulers>()));
			
			container.RegisterType<ISerializer, JSonSerializer>("JSon", new ContainerControlledLifetimeManager());
			
			// An unnamed resolve gets the null cache; only the "MemoryCache" name gets the
			// weak-reference cache, which runs on the thread pool scheduler.
			container.RegisterType<ICacheService, NullCache>();
			container.RegisterType<ICacheService, WeakReferenceMemoryCache>("MemoryCache", new ContainerControlledLifetimeManager(), new InjectionConstructor(container.Resolve<ISchedulers>().ThreadPool));

			// The factory's locator wraps this container; RegisterChildServices registers a
			// separate one per child.
			container.RegisterType<IQueryBuilderFactory, QueryBuilderFactory>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new NullableUnityServiceLocator(container)));

			// A dedicated event loop registered under the name "DBAccess", created with no error
			// callback.
			container.RegisterInstance<IScheduler>("DBAccess", container.Resolve<ISchedulers>().CreateEventLoop(errorCallback: null, schedulerName: "DBAccess"));

			container.RegisterType<IFileSelectionService, FileSelectionService>(new ContainerControlledLifetimeManager());

			container.RegisterType<IEmailService, EmailService>(new ContainerControlledLifetimeManager());
			container.RegisterType<IBrowserService, BrowserService>(new ContainerControlledLifetimeManager());
			// MessagingService receives ISchedulers resolved from the container plus the shell
			// instance.
			container.RegisterType<IMessagingService, MessagingService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<ISchedulers>(), _application.Shell));
			container.RegisterType<IVersionService, VersionService>(new ContainerControlledLifetimeManager());

			// The unnamed async messaging service shows popups inside the shell root.
			container.RegisterType<IAsyncMessaginServiceDisplayStrategyFactory, PopupDisplayStrategyFactory>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<ISchedulers>(), _application.Shell, _application.Shell.ShellRoot));
			container.RegisterType<IAsyncMessagingService, AsyncMessagingService>(new ContainerControlledLifetimeManager());

			// Resolving creates the singleton, then prompt and password prompt support are
			// registered on that instance.
			container.Resolve<IAsyncMessagingService>().RegisterPrompt().RegisterPasswordPrompt();
		}

		static void UnminimizeShell()
		{
			_application.Shell.Unminimize();
		}

		/// <summary>
		/// Sets up three named messaging services, each bound to its same-named display strategy
		/// factory through ResolvedParameter. Standard uses shell windows, Notification uses tray
		/// balloons with a 30 second value, and Status uses a null display strategy that feeds the
		/// shell status.
		/// </summary>
		static void RegisterViewServices(IUnityContainer container)
		{
			container.RegisterType<IAsyncMessaginServiceDisplayStrategyFactory, StandardWindowDisplayStrategyFactory>("Standard", new ContainerControlledLifetimeManager(), new InjectionConstructor(_application.Shell));
			container.RegisterType<IAsyncMessagingService, AsyncMessagingService>("Standard", new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IAsyncMessaginServiceDisplayStrategyFactory>("Standard")));
			container.Resolve<IAsyncMessagingService>("Standard").RegisterImagePopup().RegisterStoragePopup();

			container.RegisterType<IAsyncMessaginServiceDisplayStrategyFactory, SystrayBallonDisplayStrategyFactory>("Notification", new ContainerControlledLifetimeManager(), new InjectionConstructor(_application.Tray.Icon, TimeSpan.FromSeconds(30)));
			container.RegisterType<IAsyncMessagingService, AsyncMessagingService>("Notification", new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IAsyncMessaginServiceDisplayStrategyFactory>("Notification")));
			container.Resolve<IAsyncMessagingService>("Notification").RegisterNotification();

			container.RegisterType<IAsyncMessaginServiceDisplayStrategyFactory, NullDisplayStrategyFactory>("Status", new ContainerControlledLifetimeManager());
			container.RegisterType<IAsyncMessagingService, AsyncMessagingService>("Status", new ContainerControlledLifetimeManager(), new InjectionConstructor(new ResolvedParameter<IAsyncMessaginServiceDisplayStrategyFactory>("Status")));
			container.Resolve<IAsyncMessagingService>("Status").RegisterStatusNotification(_application.Shell.Status);
		}
		
		static void RegisterChildServices(IUnityContainer container, string childContainerId)
		{
			// Same registration as the root's, but the locator wraps the child, so queries resolve
			// child-level services.
			container.RegisterType<IQueryBuilderFactory, QueryBuilderFactory>(new ContainerControlledLifetimeManager(), new InjectionConstructor(new NullableUnityServiceLocator(container)));
		}

		static ILog RegisterLoggers(this IUnityContainer container)
		{
			var loggers = new DefaultLoggerRepository();
			// Logging output is configured from the log4net.config file.
			loggers.Register(new Log4netAppender("log4net.config"));

			container.RegisterInstance<ILoggerRepository>(loggers);
			// Logger named after the declaring type of this method, Module.
			var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			if (log.IsDebugEnabled)
			{
				// The version is logged only when debug logging is enabled.
				log.DebugFormat("Initializing Bradatro for Windows {0}", typeof(Module).Assembly.GetVersionNumber());
			}

			return log;
		}

		static void ShowError(Exception e)
		{
		}
	}
}
