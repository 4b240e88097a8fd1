using Microsoft.Practices.Composite.Modularity;
using velneNex.Umbrella.Data.Mapping;
using Unity;
using Unity.Lifetime;

namespace velneNex.Umbrella.Client.Data.Mapping
{
    public class Module : Injectable, IModule
    {
        public void Initialize()
        {
            // ContainerControlledLifetimeManager keeps one instance per container, created on
            // first resolve. The entity cache, converters and unit-of-work factory and cache are
            // therefore shared by everything resolved from it.
            Container
                .RegisterType<IEntityCache, EntityCache>(new ContainerControlledLifetimeManager())
                .RegisterType<IDataConverter, UnitOfWorkDataConverter>(new ContainerControlledLifetimeManager())
                .RegisterType<IComponentDataConverter, UnitOfWorkComponentDataConverter>(new ContainerControlledLifetimeManager())
                .RegisterType<IEntityDataConverter, UnitOfWorkEntityDataConverter>(new ContainerControlledLifetimeManager())
                .RegisterType<IUnitOfWorkFactory, UnitOfWorkFactory>(new ContainerControlledLifetimeManager())
                .RegisterType<IUnitOfWorkCache, UnitOfWorkCache>(new ContainerControlledLifetimeManager());
        }
    }
}
