using System;
using System.ComponentModel;

namespace velneNex.Umbrella.Dependencies
{
    public interface IDependencyFactory
    {
        /// <summary>
        /// A value read through the function, changed whenever one of the dependencies changes.
        /// </summary>
        IDependency<T> Create<T>(Func<T> value, params IDependency[] dependencies);

        /// <summary>
        /// A fixed filter that is announced as changed whenever one of the dependencies changes, so
        /// its users filter again.
        /// </summary>
        IDependency<Func<T, bool>> Create<T>(Func<T, bool> filter, params IDependency[] dependencies);

        /// <summary>
        /// A dependency that changes whenever any of the sources raises PropertyChanged.
        /// </summary>
        IDependency Create(params INotifyPropertyChanged[] sources);
    }
}
