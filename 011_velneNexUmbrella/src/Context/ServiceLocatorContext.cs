using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Context
{
    /// <summary>
    /// A context that looks up its own published instances, then its parent's, and at the top of the
    /// chain the owner's service locator.
    /// </summary>
    public class ServiceLocatorContext : IContext
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly Action onAttachedTo;

        public ServiceLocatorContext(object owner, Action onAttachedTo)
        {
            Owner = owner;
            this.onAttachedTo = onAttachedTo;
        }

        public object Owner { get; private set; }

        public IContext Parent { get; private set; }

        public T GetInstance<T>()
        {
            object instance;
            if (instances.TryGetValue(typeof(T), out instance))
            {
                return (T)instance;
            }

            if (Parent != null)
            {
                return Parent.GetInstance<T>();
            }

            var provider = Owner as IServiceLocatorProvider;
            return provider != null ? provider.ServiceLocator.GetInstance<T>() : default(T);
        }

        public void Publish<T>(T instance)
        {
            instances[typeof(T)] = instance;
        }

        public void AttachTo(IContext parent)
        {
            Parent = parent;

            if (onAttachedTo != null)
            {
                onAttachedTo();
            }
        }
    }
}
