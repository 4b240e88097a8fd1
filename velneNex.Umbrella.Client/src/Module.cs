/*
 * Wires the client's services into the Unity container when the module is initialized. Most
 * interfaces map to one shared instance per container, so every consumer resolving them gets the
 * same registry, cache or factory. Once the registrations are in place, the known-type registry is
 * resolved and given the error data type.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;
using velneNex.Umbrella;
using velneNex.Umbrella.Client;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Client.Data.Mapping;
using velneNex.Umbrella.Client.Resources;
using velneNex.Umbrella.Client.Security;
using velneNex.Umbrella.Client.Services;
using velneNex.Umbrella.Data.Contract;

namespace velneNex.Umbrella.Client
{
    public class Module : Injectable, IModule
    {
        #region IModule Members
        public void Initialize()
        {
            // The event aggregator is shared per container; the model factory is registered without
            // a lifetime manager, so each Resolve builds a new instance.
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IModelFactory, ModelFactory>();
            Container.RegisterType<IKnownTypeRegistry, KnownTypeRegistry>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ICredentialsService, CredentialsService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IEntityCache, EntityCache>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IUnitOfWorkFactory, UnitOfWorkFactory>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IServiceRegistry, ServiceRegistry>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IResourcesRegistry, ResourcesRegistry>(new ContainerControlledLifetimeManager());

            // Registered under its concrete type AsyncCommandCollection, because the generic type
            // is inferred from the argument; the one instance is handed out on every resolve.
            Container.RegisterInstance(new AsyncCommandCollection(), new ContainerControlledLifetimeManager());
            // No lifetime manager here: each resolve of ICommandProvider builds a new
            // CommandProvider.
            Container.RegisterType<ICommandProvider, CommandProvider>();

            // Must come after the registrations above; since the known-type registry is
            // container-controlled, the instance changed here is the one every later resolve
            // returns.
            IKnownTypeRegistry knownTypes = Container.Resolve<IKnownTypeRegistry>();
            knownTypes.Register(typeof(Umbrella.Data.Contract.Errors.EntityErrorData));
        }

        #endregion
    }
}
