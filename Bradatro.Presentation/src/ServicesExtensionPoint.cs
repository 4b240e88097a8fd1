using System;
using CommonServiceLocator;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Navigation;
using velneNex.Umbrella.Services.Contract.Diagnostics;
using velneNex.Umbrella.Web.Cache;
using ApplicationFramework.Contracts;
using ApplicationFramework.Contracts.Analytics;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Contracts.Messaging;
using ApplicationFramework.Presentation.FileSelection;
using ApplicationFramework.Services.ApplicationControl;
using ApplicationFramework.Storage;
using Bradatro.Business.Contracts;
using Bradatro.Business.Contracts.Synchronization;
using Bradatro.Business.Services.Contracts;
using Bradatro.Client.Contracts;
using velneNex.Umbrella.Services.Messaging;
using IAsyncMessagingService = ApplicationFramework.Contracts.Messaging.IAsyncMessagingService;

namespace Bradatro.Presentation
{
	/// <summary>
	/// An extension point targeting services.
	/// </summary>
	public sealed class ServicesExtensionPoint : IExtensionPoint<ViewModelBase>
	{
		/// <summary>
		/// Retrieves an implementation of <see cref="IExtendedNavigationController{ApplicationPages}"/>.
		/// </summary>
		public IExtendedNavigationController<ApplicationPages> Navigation
		{
			// Every property resolves from the view model's service locator at each read, so no
			// instance is cached here and the locator's registration decides whether callers share
			// one.
			get { return ExtendedValue.ServiceLocator.GetInstance<IExtendedNavigationController<ApplicationPages>>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="ISchedulers"/>.
		/// </summary>
		public ISchedulers Schedulers
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<ISchedulers>(); }
		}
		
		/// <summary>
		/// Retrieves an implementation of <see cref="IPerformanceCountersService"/>.
		/// </summary>
		public IPerformanceCountersService Performance
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IPerformanceCountersService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="ICacheService"/>.
		/// </summary>
		public ICacheService CacheService
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<ICacheService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IEmailService"/>.
		/// </summary>
		public IEmailService EmailService
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IEmailService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="ISynchronizationPathService"/>.
		/// </summary>
		public ISynchronizationPathService SynchronizationPathService
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<ISynchronizationPathService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IAuthenticationService"/>.
		/// </summary>
		public IAuthenticationService Authentication
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IAuthenticationService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IBrowserService"/>.
		/// </summary>
		public IBrowserService Browser
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IBrowserService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IUpgradeService"/>.
		/// </summary>
		public IUpgradeService Upgrade
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IUpgradeService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IRegisterService"/>.
		/// </summary>
		public IRegisterService Register
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IRegisterService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IFindStuffService"/>.
		/// </summary>
		public IFindStuffService FindStuff
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IFindStuffService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="ICommunityService"/>.
		/// </summary>
		public ICommunityService CommunityService
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<ICommunityService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="ISearchService"/>.
		/// </summary>
		public ISearchService Search
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<ISearchService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IMediaService"/>.
		/// </summary>
		public IMediaService Media
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IMediaService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IAlbumServiceWrapper"/>.
		/// </summary>
		public IAlbumServiceWrapper Album
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IAlbumServiceWrapper>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="ISiteLoginService"/>.
		/// </summary>
		public ISiteLoginService SiteLoginService
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<ISiteLoginService>(); }
		}
		/// <summary>
		/// Retrieves an implementation of <see cref="IMessagingService"/>.
		/// </summary>
		public IMessagingService Messaging
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IMessagingService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IAsyncMessagingService"/>.
		/// </summary>
		public IAsyncMessagingService AsyncMessaging
		{
			// The unnamed registration of IAsyncMessagingService; the "Standard", "Status" and
			// "Notification" properties below resolve named registrations of the same interface,
			// so each name must be registered or the lookup fails.
			get { return ExtendedValue.ServiceLocator.GetInstance<IAsyncMessagingService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IAsyncMessagingService"/>.
		/// </summary>
		public IAsyncMessagingService StandartWindowAsyncMessage
		{
			// Resolves the registration named "Standard", which is distinct from the unnamed one
			// returned by AsyncMessaging.
			get { return ExtendedValue.ServiceLocator.GetInstance<IAsyncMessagingService>("Standard"); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IFolderValidationService"/>.
		/// </summary>
		public IFolderValidationService ValidationService
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IFolderValidationService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IAsyncMessagingService"/>.
		/// </summary>
		public IAsyncMessagingService Status
		{
			// Resolves the registration named "Status"; renaming it here or at registration breaks
			// the lookup at run time, not at compile time.
			get { return ExtendedValue.ServiceLocator.GetInstance<IAsyncMessagingService>("Status"); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IFileSelectionService"/>.
		/// </summary>
		public IFileSelectionService FileSelection
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IFileSelectionService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of the <see cref="IStorageService"/>.
		/// </summary>
		public IStorageService StorageService
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IStorageService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="ISynchronizationService"/>.
		/// </summary>
		public ISynchronizationService SynchronizationService
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<ISynchronizationService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IFolderPrivacyService"/>.
		/// </summary>
		public IFolderPrivacyService FolderPrivacyService
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IFolderPrivacyService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="ISocialActivityService"/>.
		/// </summary>
		public ISocialActivityService SocialActivityService
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<ISocialActivityService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IBackgroundTransferService"/>.
		/// </summary>
		public IBackgroundTransferService BackgroundTransferService
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IBackgroundTransferService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IBackgroundTransferStore"/>.
		/// </summary>
		public IBackgroundTransferStore BackgroundTransferStore
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IBackgroundTransferStore>(); }
		}

		/// <summary>
		/// Retrieves an implementation of the of <see cref="IVersionService"/>.
		/// </summary>
		public IVersionService VersionService
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IVersionService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IApplicationControlService"/>.
		/// </summary>
		public IApplicationControlService ApplicationControl
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IApplicationControlService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="ISettingsService"/>.
		/// </summary>
		public ISettingsService Settings
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<ISettingsService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IExceptionResponseService"/>.
		/// </summary>
		public IExceptionResponseService ExceptionResponse
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IExceptionResponseService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IAsyncMessagingService"/>.
		/// </summary>
		public IAsyncMessagingService NotificationService
		{
			// Resolves the registration named "Notification", separate from the other messaging
			// registrations.
			get { return ExtendedValue.ServiceLocator.GetInstance<IAsyncMessagingService>("Notification"); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IAnalyticsService"/>.
		/// </summary>
		public IAnalyticsService Analytics
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IAnalyticsService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IUploadManagerService"/>.
		/// </summary>
		public IUploadManagerService UploadManager
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IUploadManagerService>(); }
		}

		/// <summary>
		/// Retrieves an implementation of <see cref="IAccountInfoService"/>.
		/// </summary>
		public IAccountInfoService AccountMonitor
		{
			get { return ExtendedValue.ServiceLocator.GetInstance<IAccountInfoService>(); }
		}

		#region Extension Point

		/// <summary>
		/// The extended type.
		/// </summary>
		Type IExtensionPoint.ExtendedType
		{
			// Reports ViewModelBase even when the extended instance is a derived view model.
			get
			{
				return typeof(ViewModelBase);
			}
		}

		/// <summary>
		/// The extended value.
		/// </summary>
		object IExtensionPoint.ExtendedValue
		{
			get { return ExtendedValue; }
		}

		/// <summary>
		/// The extended value.
		/// </summary>
		public ViewModelBase ExtendedValue { get; private set; }

		#endregion

		#region Lifecycle

		/// <summary>
		/// Initializes a new instance of the <see cref="ServicesExtensionPoint"/>.
		/// </summary>
		/// <param name="source"></param>
		public ServicesExtensionPoint(ViewModelBase source)
		{
			// Rejects a null view model here, so the service properties never read ServiceLocator
			// through a null reference.
			source
				.Validation()
				.NotNull("source");

			ExtendedValue = source;
		}

		#endregion
	}
}
