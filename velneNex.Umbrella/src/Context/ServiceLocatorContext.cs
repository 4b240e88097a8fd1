using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Context
{
    /// <summary>
    /// A context that locates instances like a service locator: its own published ones first, then
    /// its parent's. Where none was published along the chain, it gives the default value.
    /// </summary>
    public class ServiceLocatorContext : IContext
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly Action onAttachedTo;

        public ServiceLocatorContext(object owner, Action onAttachedTo)
        {
            this.onAttachedTo = onAttachedTo;
        }

        private IContext Parent { get; set; }

        public T GetInstance<T>()
        {
            object instance;
            if (instances.TryGetValue(typeof(T), out instance))
            {
                return (T)instance;
            }

            return Parent != null ? Parent.GetInstance<T>() : default(T);
        }

        public void Publish<T>(T instance)
        {
            instances[typeof(T)] = instance;
        }

        public void AttachTo(IContext parent)
        {
            Parent = parent;
            onAttachedTo();
        }
    }
}
