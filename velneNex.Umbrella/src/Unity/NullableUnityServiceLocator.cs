using System;
using System.Collections.Generic;
using CommonServiceLocator;
using global::Unity;

namespace velneNex.Umbrella.Unity
{
    /// <summary>
    /// Gives null for an interface that has no registration, where resolving would throw; concrete
    /// types are still built by the container.
    /// </summary>
    public class NullableUnityServiceLocator : ServiceLocatorImplBase
    {
        public NullableUnityServiceLocator(IUnityContainer container)
        {
            Container = container;
        }

        public IUnityContainer Container { get; private set; }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            if (serviceType.IsInterface && !IsRegistered(serviceType, key))
                return null;
            return Container.Resolve(serviceType, key);
        }

        /// <summary>
        /// A closed generic counts as registered when its open definition is.
        /// </summary>
        private bool IsRegistered(Type serviceType, string key)
        {
            return Container.IsRegistered(serviceType, key)
                || (serviceType.IsGenericType && Container.IsRegistered(serviceType.GetGenericTypeDefinition(), key));
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return Container.ResolveAll(serviceType);
        }
    }
}
