// Replaces System.Windows.Interactivity.Behavior<T> from Blend's System.Windows.Interactivity (only the members the code uses).
using System;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Behavior attached to one object at a time: Attach sets AssociatedObject and calls OnAttached,
    /// Detach calls OnDetaching and clears it.
    /// </summary>
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(T associatedObject)
        {
            if (associatedObject == null)
            {
                throw new ArgumentNullException("associatedObject");
            }

            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached.");
            }

            AssociatedObject = associatedObject;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
