/*
 * Builds dependencies. The value and filter forms wrap a ValueDependency, and the source form
 * turns plain PropertyChanged raisers into one Dependency.
 */
using System;
using System.ComponentModel;

namespace velneNex.Umbrella.Dependencies
{
    public class DependencyFactory : IDependencyFactory
    {
        public IDependency<T> Create<T>(Func<T> value, params IDependency[] dependencies)
        {
            return new ValueDependency<T>(value, dependencies);
        }

        public IDependency<Func<T, bool>> Create<T>(Func<T, bool> filter, params IDependency[] dependencies)
        {
            // The filter is captured once, so every read of Value returns that same delegate.
            return new ValueDependency<Func<T, bool>>(() => filter, dependencies);
        }

        public IDependency Create(params INotifyPropertyChanged[] sources)
        {
            var dependency = new Dependency();

            foreach (var source in sources)
            {
                // The handler is never removed, so each source keeps the dependency alive.
                source.PropertyChanged += (s, e) => dependency.Invalidate();
            }

            return dependency;
        }
    }
}
