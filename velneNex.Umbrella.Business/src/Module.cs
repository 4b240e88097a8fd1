/*
 * Registers the business layer in the Unity container. The identity provider and the rule registry
 * get one instance per container, while business services and error trackers get one per container
 * in the hierarchy. It then adds the two default before-rules.
 */
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;
using velneNex.Umbrella.Business.Rules;

namespace velneNex.Umbrella.Business
{
    [Module( ModuleName = "Umbrella.Business" )]
    public class Module : Injectable, IModule
    {
        #region IModule Members

        public void Initialize()
        {
            Container.RegisterType<IIdentityProvider, IdentityProvider>( new ContainerControlledLifetimeManager() );
            Container.RegisterType(typeof(IBusiness<>), typeof(Business<>), new HierarchicalLifetimeManager());
            Container.RegisterType<IBusinessRuleRegistry, BusinessRuleRegistry>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IBusinessErrorTracker, BusinessErrorTracker>( new HierarchicalLifetimeManager() );
            
            // Resolving returns the single registered registry, the same one every Business<T>
            // receives. Rules run in registration order, so the concurrency check comes first, and
            // each Initialize call appends both rules again.
            var registry = Container.Resolve<IBusinessRuleRegistry>(); // ensure we get an instance, and not a RegisteredType
            registry.RegisterBefore<OptimisticConcurrencyRule>();
            registry.RegisterBefore<ValidationRule>();
        }

        #endregion
    }
}
