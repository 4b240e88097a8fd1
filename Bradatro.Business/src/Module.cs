/*
 * Registers the business-layer services into Unity containers in two phases. InitializeCore runs
 * once against the root container, and InitializeChild runs once per child container id, adding
 * synchronization, background transfer, analytics and upload management on top of the child's own
 * singletons. Most registrations use ResolvedParameter, so dependencies are looked up only when a
 * service is first resolved and registration order rarely matters. The exceptions are
 * RegisterSynchronizationErrors and RegisterAnalytics, which resolve IFolderValidationService and
 * ISchedulers while registering. The only shared state is the cached application data path, which
 * goes into each child's transfer temp folder.
 */
using System;
using System.IO;
using ApplicationFramework.Contracts.Analytics;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Services.Analytics;
using ApplicationFramework.Services.BackgroundTransfer.PersistentService;
using ApplicationFramework.Services.BackgroundTransfer.PersistentService.Configurations;
using ApplicationFramework.Services.BackgroundTransfer.WebRequestService;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Unity;
using Bradatro.Business.Contracts;
using Bradatro.Business.Services;
using Bradatro.Business.Services.Analytics;
using Bradatro.Business.Services.ApplicationStartup;
using Bradatro.Business.Services.Authentication;
using Bradatro.Business.Services.BackgroundTransferState;
using Bradatro.Business.Services.Errors;
using Bradatro.Business.Services.Exception;
using Bradatro.Business.Services.ServiceWrappers;
using Bradatro.Business.Services.Settings;
using Bradatro.Business.Services.Synchronization;
using Bradatro.Business.Services.Validation;
using Bradatro.Client;
using Bradatro.Client.BackgroundTransferAuthInjection;
using Bradatro.Client.Contracts;
using Bradatro.Business.Contracts.Synchronization;
using Bradatro.Business.Services.FolderPrivacy;
using Bradatro.Business.Services.AccountStorageStatus;
using FileSynchronizationFilterService = Bradatro.Business.Services.Synchronization.FileSynchronizationFilterService;
using ApplicationFramework.Contracts.Messaging;
using Bradatro.Business.Services.Synchronization.Errors.FolderNameHasIllegalCharacters;
using Bradatro.Business.Services.Synchronization.Errors.FolderTooDeep;
using Bradatro.Business.Services.Synchronization.Errors.FolderHasTooManyFolders;
using Bradatro.Business.Services.Errors.FolderTooBig;





namespace Bradatro.Business
{
    /// <summary>
    /// Holds no instance state; the static path cache below is its only field.
    /// </summary>
    public static class Module
    {
        /// <summary>
        /// Null until ApplicationDataDirectory is first read; after that it holds the resolved
        /// folder for the rest of the process.
        /// </summary>
        private static string _applicationDataDirectory;

        /// <summary>
        /// Registers the container-wide singletons. The authentication service uses the
        /// unit-of-work factory registered under the name "authentication".
        /// </summary>
        public static void InitializeCore(IUnityContainer container)
        {
            // Every constructor argument is a ResolvedParameter, so IAccountService, ISchedulers
            // and the "authentication" unit-of-work factory only need to be registered by the time
            // this service is first resolved, not when InitializeCore runs.
            container.RegisterType<IAuthenticationService, AuthenticationService>(
                new ContainerControlledLifetimeManager(),
                    new InjectionConstructor(new ResolvedParameter<IAccountService>(),
                                             new ResolvedParameter<velneNex.Umbrella.Concurrency.ISchedulers>(),
                                             new ResolvedParameter<ApplicationFramework.DAL.IUnitOfWorkFactory>("authentication"))
            );

            // These two registrations sit on the root container, so child containers see them
            // through their parent instead of registering their own copies.
            container.RegisterType<IExceptionResponseService, ExceptionResponseService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAccountInfoService, AccountInfoService>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Registers the per-child-container services. The child id is used in the transfer temp
        /// path.
        /// </summary>
        public static void InitializeChild(IUnityContainer container, string childContainerId)
        {
            // Registrations from here on go into the child container, so each child id gets its
            // own singleton of each service rather than sharing one with other children.
            container.RegisterType<IAlbumServiceWrapper, AlbumServiceWrapper>(new ContainerControlledLifetimeManager());

            // Only registered here; the container creates each service on first resolve and keeps
            // that one instance for the child.
            container.RegisterType<IFolderPrivacyService, FolderPrivacyService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IApplicationStartupService, ApplicationStartupService>(new ContainerControlledLifetimeManager());
            container.RegisterType<INetworkMonitoringService, NetworkMonitoringService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISocialActivityService, SocialActivityService>(new ContainerControlledLifetimeManager());
            // Uses the fully qualified Services.Contracts interface, the same type
            // SynchronizationService asks for in its constructor, so both refer to this one
            // registration.
            container.RegisterType<Bradatro.Business.Services.Contracts.ISettingsService, SettingsService>(new ContainerControlledLifetimeManager());
            // Synchronization is registered before analytics even though SynchronizationService
            // takes IAnalyticsService; that is fine because its arguments are ResolvedParameters
            // read at resolve time.
            RegisterSynchronization(container);
            // The child id is passed on so the persistent transfer service gets a temp folder of
            // its own under this child's id.
            RegisterBackgroundTransfer(container, childContainerId);
            RegisterAnalytics(container);
            RegisterAccountStorageMonitors(container);
        }

        /// <summary>
        /// Read by RegisterBackgroundTransfer when it builds each child's temp path, so the first
        /// child registration is what computes and caches the value.
        /// </summary>
        public static string ApplicationDataDirectory
        {
            get
            {
                // The path is worked out once and cached in the backing field. If the system gives
                // no application data folder, it falls back to the base directory, then the
                // current directory, then an empty string.
                return Lazy.Get(ref _applicationDataDirectory,
                    () =>
                    {
                        // Environment.GetFolderPath returns an empty string when the folder is
                        // missing, and that case is what the check below handles.
                        var folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        if (!folder.HasValue())
                        {
                            // The null-coalescing chain ensures the cached value is never null, so
                            // Path.Combine in RegisterBackgroundTransfer always gets a string.
                            folder = AppDomain.CurrentDomain.BaseDirectory ?? Environment.CurrentDirectory ?? String.Empty;
                        }
                        // Whatever is returned here is stored in _applicationDataDirectory and
                        // reused on every later read.
                        return folder;
                    }
                );
            }
        }

        /// <summary>
        /// Registers the synchronization service and its collaborators; the service itself is
        /// registered first because all of its dependencies are resolved lazily.
        /// </summary>
        private static void RegisterSynchronization(IUnityContainer container)
        {
            // The "Notification" messaging service matches
            // Constants.NotificationMessagingServiceName and the channel of that name set up in
            // the application's RegisterViewServices. IErrorDefinition[] is resolved as an array,
            // which Unity fills from the named registrations of IErrorDefinition.
            container.RegisterType<ISynchronizationService, SynchronizationService>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    new ResolvedParameter<velneNex.Umbrella.Concurrency.ISchedulers>(),
                    new ResolvedParameter<Bradatro.Client.Contracts.IAuthenticationService>(),
                    new ResolvedParameter<ISynchronizationPathService>(),
                    new ResolvedParameter<IAlbumServiceWrapper>(),
                    new ResolvedParameter<ApplicationFramework.Storage.IStorageService>(),
                    new ResolvedParameter<ApplicationFramework.Services.IDriveDetectorService>(),
                    new ResolvedParameter<Services.Contracts.ISettingsService>(),
                    new ResolvedParameter<IFileSynchronizationFilterService>(),
                    new ResolvedParameter<Services.Errors.IErrorBuilder>(),
                    new ResolvedParameter<IErrorDefinition[]>(),
                    new ResolvedParameter<ApplicationFramework.Contracts.Messaging.IAsyncMessagingService>("Notification"),
                    new ResolvedParameter<IExceptionResponseService>(),
                    new ResolvedParameter<IApplicationStartupService>(),
                    new ResolvedParameter<IAnalyticsService>()
                    )
                );
            // Store access runs on the "DBAccess" scheduler, the same one the background transfer
            // store uses.
            container.RegisterType<ISynchronizationStore, SynchronizationStore>(new ContainerControlledLifetimeManager(),
                                    new InjectionConstructor(new ResolvedParameter<ApplicationFramework.DAL.IUnitOfWorkFactory>(),
                                                            new ResolvedParameter<System.Reactive.Concurrency.IScheduler>("DBAccess")));
            // Registered after SynchronizationService, which needs it, and that is valid only
            // because ResolvedParameter defers the lookup.
            container.RegisterType<ISynchronizationPathService, SynchronizationPathService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISynchronizationWatcher, SynchronizationWatcher>(new ContainerControlledLifetimeManager());
			container.RegisterType<IFileTypeValidationService, FileTypeValidationService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFileSynchronizationFilterService, FileSynchronizationFilterService>(new ContainerControlledLifetimeManager());
            // Must stay ahead of RegisterSynchronizationErrors, which resolves this service at
            // once to build one of the folder rules.
            container.RegisterType<IFolderValidationService, FolderValidationService>(new ContainerControlledLifetimeManager());
            // Adds the IErrorBuilder that SynchronizationService takes as a constructor argument.
            RegisterSynchronizationErrors(container);
        }

        /// <summary>
        /// Builds the folder rules once per child container, so all synchronization in that child
        /// shares the same rule instances through the singleton ErrorBuilder.
        /// </summary>
        private static void RegisterSynchronizationErrors(IUnityContainer container)
        {
            // The folder validation service is resolved here, at registration time, so it has to
            // be registered before this runs; RegisterSynchronization registers it just before
            // calling this method.
            var folderErrorDefinitions = new IFolderErrorDefinition[]
                                             {
                                                 new FolderIsTooDeepErrorDefinition(),
                                                 new FolderIsTooBigErrorDefinition(),
                                                 new FolderHasTooManyFoldersErrorDefinition(),
                                                 new NonLegalCharactersErrorDefinition(container.Resolve<IFolderValidationService>())
                                             };
            // The error builder gets the folder rules as fixed instances and an empty file rule
            // list, so it reports no file-level errors.
            container.RegisterType<IErrorBuilder, ErrorBuilder>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    new ResolvedParameter<velneNex.Umbrella.Concurrency.ISchedulers>(),
                    folderErrorDefinitions,
                    new IFileErrorDefinition[0])
                );
        }

        /// <summary>
        /// Builds a chain of transfer services: the persistent service at the top hands work to the
        /// auth-injecting decorator, which wraps the web-request service that does the network work
        /// with the "backgroundTransfer" IWebRequestCreate. For example, with an application data
        /// folder of C:\Data and a child id of main, the temp folder becomes
        /// C:\Data\Bradatro\main\Temporary Internet Files, so children never share temp files.
        /// </summary>
        private static void RegisterBackgroundTransfer(IUnityContainer container, string childContainerId)
        {
            // This singleton is the state service that the persistent transfer service receives
            // through its ResolvedParameter.
            container.RegisterType<IBackgroundTransferStateService, TransferStateService>(new ContainerControlledLifetimeManager());

            // Register WebRequest for background transfers
            container.RegisterType<System.Net.IWebRequestCreate, WebRequestCreate>(
                "backgroundTransfer", new ContainerControlledLifetimeManager());

            // Backgrounds transfer persistent service
            container.RegisterType<ApplicationFramework.Services.BackgroundTransfer.PersistentService.BackgroundTransferStore>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    new ResolvedParameter<velneNex.Umbrella.Concurrency.ISchedulers>(),
                    new ResolvedParameter<System.Reactive.Concurrency.IScheduler>("DBAccess"),
                    new ResolvedParameter<ApplicationFramework.DAL.IUnitOfWorkFactory>(),
                    64 * 1024,
                    TimeSpan.FromDays(7)
                )
            );
            // The persistent service takes the store by its class, and the view models by its
            // interface: both get the one store.
            container.RegisterType<ApplicationFramework.Contracts.BackgroundTransfer.IBackgroundTransferStore, ApplicationFramework.Services.BackgroundTransfer.PersistentService.BackgroundTransferStore>(new ContainerControlledLifetimeManager());

            // The number of parallel transfers is set to the processor count of the machine.
            container.RegisterType<ApplicationFramework.Contracts.BackgroundTransfer.IBackgroundTransferService, WebRequestBackgroundTransferService>(
                "webRequestBackgroundTransferService", new ContainerControlledLifetimeManager(),
                new InjectionConstructor(new ResolvedParameter<velneNex.Umbrella.Concurrency.ISchedulers>(),
                    new ResolvedParameter<System.Net.IWebRequestCreate>("backgroundTransfer"),
                    Environment.ProcessorCount
                )
            );
          
            // This decorator wraps the named web-request service and takes the current
            // authentication service, so every transfer goes through it before reaching the
            // network.
            container.RegisterType<ApplicationFramework.Contracts.BackgroundTransfer.IBackgroundTransferService, AuthInjectorBackGroundTransferService>(
                "authInjectorBackgroundTransferService",
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    new ResolvedParameter<ApplicationFramework.Contracts.BackgroundTransfer.IBackgroundTransferService>("webRequestBackgroundTransferService"),
                    new ResolvedParameter<Bradatro.Client.Contracts.IAuthenticationService>()
                )
            );
            
            // The background transfer service
            container.RegisterType<ApplicationFramework.Contracts.BackgroundTransfer.IBackgroundTransferService, PersistentBackgroundTransferService>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    new ResolvedParameter<velneNex.Umbrella.Concurrency.ISchedulers>(),
                    new ResolvedParameter<ApplicationFramework.Services.BackgroundTransfer.PersistentService.BackgroundTransferStore>(),
                    new NullableUnityServiceLocator(container),
                    new ResolvedParameter<IBackgroundTransferStateService>(),
                    new ResolvedParameter<IBackgroundTransferService>("authInjectorBackgroundTransferService"),
                    Path.Combine(ApplicationDataDirectory, "Bradatro", childContainerId, "Temporary Internet Files")
                    )
                );
        }

        /// <summary>
        /// The literal "Analytics.RemoteAnalytics" equals Constants.RemoteAnalyticsServiceName, so
        /// code that resolves by that constant gets the remote service directly and skips the
        /// buffer.
        /// </summary>
        private static void RegisterAnalytics(IUnityContainer container)
        {
            // Named, so a plain resolve of IAnalyticsService, as done for SynchronizationService,
            // gets the buffered service registered next, not this one.
            container.RegisterType<IAnalyticsService, BradatroAnalyticsService>(
                "Analytics.RemoteAnalytics",
                new ContainerControlledLifetimeManager());

            // The unnamed analytics service buffers events and forwards them to the named remote
            // service. Its two scheduler arguments are resolved now, so ISchedulers must already
            // be registered when this runs.
            container.RegisterType<IAnalyticsService, AnalyticsBufferedStorageService>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    container.Resolve<velneNex.Umbrella.Concurrency.ISchedulers>().ThreadPool,
                    container.Resolve<velneNex.Umbrella.Concurrency.ISchedulers>().ThreadPool,
                    new ResolvedParameter<IAnalyticsService>("Analytics.RemoteAnalytics")));
        }

        /// <summary>
        /// Registers upload management; the two-phase pattern means each child container gets its
        /// own UploadManagerService.
        /// </summary>
        private static void RegisterAccountStorageMonitors(IUnityContainer container)
        {
            // Registered with no injection constructor, so Unity picks the constructor and
            // resolves its parameters when the service is first requested.
            container
                .RegisterType<IUploadManagerService, UploadManagerService>
                (
                new ContainerControlledLifetimeManager());
        }
    }
}
