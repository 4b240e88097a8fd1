/*
 * Wires the client layer into a Unity container. InitializeCore builds one serializer that pairs
 * each reply type with its generated static deserializer and registers it. It then registers
 * repositories under string names and services as per-container singletons, each service built
 * from the repository whose name its ResolvedParameter gives. InitializeChild adds the album
 * repository and service to a given container, the service also taking an authentication service
 * resolved from that container or its parents. Names are what link repositories to services, so
 * renaming a registration means renaming the matching ResolvedParameter too.
 */
using ApplicationFramework.Serialization;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Bradatro.Client.Contracts;
using Bradatro.Client.Repositories;
using Bradatro.Client.Serialization.Static;
using Bradatro.Client.Services;
using Bradatro.Entities;
using velneNex.Umbrella;
using velneNex.Umbrella.Patterns.Serialization;
using velneNex.Umbrella.Web.Query;

namespace Bradatro.Client
{
    public class Module
    {
        public static void InitializeCore(IUnityContainer container)
        {
            var serializer = new GenericSerializer();
            
            // Each Register call pairs a reply type with a factory for its deserializer; the
            // generic argument and the deserializer class must match, e.g.
            // EntityQueryResponse<BradatroUser> with
            // EntityQueryResponse_BradatroUserStaticDeserializer.
            serializer.Register<EntityQueryResponse<BradatroLogin>>(() => StaticDeserializer.Create<EntityQueryResponse<BradatroLogin>>(EntityQueryResponse_BradatroLoginStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<BradatroUser>>(() => StaticDeserializer.Create<EntityQueryResponse<BradatroUser>>(EntityQueryResponse_BradatroUserStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<FindStuffCategories>>(() => StaticDeserializer.Create<EntityQueryResponse<FindStuffCategories>>(EntityQueryResponse_FindStuffCategoriesStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<FindStuffCategoryResponse>>(() => StaticDeserializer.Create<EntityQueryResponse<FindStuffCategoryResponse>>(EntityQueryResponse_FindStuffCategoryResponseStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<SearchResultResponse>>(() => StaticDeserializer.Create<EntityQueryResponse<SearchResultResponse>>(EntityQueryResponse_SearchResultResponseStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<MediaResponse>>(() => StaticDeserializer.Create<EntityQueryResponse<MediaResponse>>(EntityQueryResponse_MediaResponseStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<MediaMetadata>>(() => StaticDeserializer.Create<EntityQueryResponse<MediaMetadata>>(EntityQueryResponse_MediaMetadataStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<AlbumResponse>>(() => StaticDeserializer.Create<EntityQueryResponse<AlbumResponse>>(EntityQueryResponse_AlbumResponseStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<UserMedia>>(() => StaticDeserializer.Create<EntityQueryResponse<UserMedia>>(EntityQueryResponse_UserMediaStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<BradatroUrl>>(() => StaticDeserializer.Create<EntityQueryResponse<BradatroUrl>>(EntityQueryResponse_BradatroUrlStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<ActivityRollup>>(() => StaticDeserializer.Create<EntityQueryResponse<ActivityRollup>>(EntityQueryResponse_ActivityRollupStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<PrivacySettingsResponse>>(() => StaticDeserializer.Create<EntityQueryResponse<PrivacySettingsResponse>>(EntityQueryResponse_PrivacySettingsResponseStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<BradatroUpdateResponse>>(() => StaticDeserializer.Create<EntityQueryResponse<BradatroUpdateResponse>>(EntityQueryResponse_BradatroUpdateResponseStaticDeserializer.Deserialize));
            // The error body is registered as a bare type, not inside EntityQueryResponse, because
            // failed requests return it without the reply envelope.
            serializer.Register<BradatroErrorResponse>(() => StaticDeserializer.Create<BradatroErrorResponse>(BradatroErrorResponseStaticDeserializer.Deserialize));
            serializer.Register<EntityQueryResponse<BradatroResponse>>(() => StaticDeserializer.Create<EntityQueryResponse<BradatroResponse>>(EntityQueryResponse_BradatroResponseStaticDeserializer.Deserialize));
            
            // Registered as an instance, so every resolution of ISerializer from this container or
            // its children returns this same serializer with the registrations above.
            container.RegisterInstance<ISerializer>(serializer);

            #region repositories
            // These registrations have no lifetime manager, so Unity builds a new repository on
            // each resolution of the name. The names are the keys the ResolvedParameter entries
            // below look up, e.g. TrackingRepository is registered as "Analytics".
            container.RegisterType<IRepository, RegisterRepository>("Register");
            container.RegisterType<IRepository, AccountRepository>("Account");
            container.RegisterType<IRepository, FindStuffRepository>("FindStuff");
            container.RegisterType<IRepository, SearchRepository>("Search");
            container.RegisterType<IRepository, MediaRepository>("Media");
            container.RegisterType<IRepository, UserRepository>("User");
            container.RegisterType<IRepository, SubDomainMediaRepository>("SubDomainMedia");
            container.RegisterType<IRepository, CommunityRepository>("Community");
            container.RegisterType<IRepository, UpgradeRepository>("Upgrade");
            container.RegisterType<IRepository, SiteLoginRepository>("SiteLogin");
            container.RegisterType<IRepository, TrackingRepository>("Analytics");
            #endregion
            #region services
            // ContainerControlledLifetimeManager keeps one service per container, so its
            // repository is resolved once, when that service is first built. InjectionConstructor
            // picks the constructor taking a single IRepository; changing a service constructor's
            // parameters means changing this, or resolution fails.
            container.RegisterType<IRegisterService, RegisterService>(new ContainerControlledLifetimeManager(),
                                                                      new InjectionConstructor(new ResolvedParameter<IRepository>("Register")));

            container.RegisterType<IAccountService, AccountService>(new ContainerControlledLifetimeManager(),
                                                                           new InjectionConstructor(new ResolvedParameter<IRepository>("Account")));
            container.RegisterType<IFindStuffService, FindStuffService>(new ContainerControlledLifetimeManager(),
                                                                               new InjectionConstructor(new ResolvedParameter<IRepository>("FindStuff")));

            container.RegisterType<IUserService, UserService>(new ContainerControlledLifetimeManager(),
                                                                     new InjectionConstructor(new ResolvedParameter<IRepository>("User")));

            container.RegisterType<ICommunityService, CommunityService>(new ContainerControlledLifetimeManager(),
                                                                               new InjectionConstructor(new ResolvedParameter<IRepository>("Community")));
            container.RegisterType<IUpgradeService, UpgradeService>(new ContainerControlledLifetimeManager(),
                                                                           new InjectionConstructor(new ResolvedParameter<IRepository>("Upgrade")));
            container.RegisterType<ISiteLoginService, SiteLoginService>(new ContainerControlledLifetimeManager(),
                                                                               new InjectionConstructor(new ResolvedParameter<IRepository>("SiteLogin")));
            // TrackingService gets the repository registered as "Analytics", not one named after
            // the service.
            container.RegisterType<ITrackingService, TrackingService>(new ContainerControlledLifetimeManager(),
                                                                             new InjectionConstructor(new ResolvedParameter<IRepository>("Analytics")));
            #endregion
        }

        /// <summary>
        /// Registers only into the given container, so album repository and service come from that
        /// container rather than from the registrations in InitializeCore.
        /// </summary>
        public static void InitializeChild(IUnityContainer container, string childContainerId)
        {
            container.RegisterType<IRepository, AlbumRepository>("Album");
            // The constructor takes the "Album" repository plus an unnamed IAuthenticationService,
            // which must be registered in this container or a parent. The singleton is per
            // container, so each container set up here gets its own AlbumService.
            container.RegisterType<IAlbumService, AlbumService>(new ContainerControlledLifetimeManager(),
                                                                new InjectionConstructor(new ResolvedParameter<IRepository>("Album"), new ResolvedParameter<IAuthenticationService>()));
        }
    }
}
