/*
 * Builds each unit of work in its own child container. The cache, the converters, the change
 * tracker and the model factory are then single instances shared inside that unit of work and kept
 * apart from other units of work.
 */
namespace velneNex.Umbrella.Client.Data.Mapping
{
    using global::Unity;
    using global::Unity.Lifetime;
    using velneNex.Umbrella.Client.Data.Mapping;
    using velneNex.Umbrella.Data.Mapping;
    using velneNex.Umbrella.Loading;
    using velneNex.Umbrella.Services;
    using velneNex.Umbrella.Unity;

    public class UnitOfWorkFactory : Injectable, IUnitOfWorkFactory
    {
        public IUnitOfWork Create()
        {
            var container = this.Container.CreateChildContainer();

            // With ContainerControlledLifetimeManager there is one instance per child container,
            // so the converters and UnitOfWorkStatus all resolve the same cache.
            container.RegisterType<IUnitOfWorkCache, UnitOfWorkCache>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDataConverter, UnitOfWorkDataConverter>(new ContainerControlledLifetimeManager());
            container.RegisterType<IEntityDataConverter, UnitOfWorkEntityDataConverter>(new ContainerControlledLifetimeManager());
            container.RegisterType<IComponentDataConverter, UnitOfWorkComponentDataConverter>(new ContainerControlledLifetimeManager());
            container.RegisterType<IChangeTracker, ChangeTracker>(new ContainerControlledLifetimeManager());
            container.RegisterType<IModelFactory, ModelFactory>(new ContainerControlledLifetimeManager());

            var serviceLocator = UnityContainerProvider.Initialize(container);
            var unitOfWork = serviceLocator.GetInstance<UnitOfWork>();
            // Registering the instance afterwards makes later resolutions of IUnitOfWork from this
            // child container return this same unit of work.
            container.RegisterInstance<IUnitOfWork>(unitOfWork);
            return unitOfWork;
        }
    }
}
