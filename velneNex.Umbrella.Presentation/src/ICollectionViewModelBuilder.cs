/*
 * Declares a fluent builder for a collection view model that converts TFrom items into TTo view
 * items and back. Source, Filter, the two To overloads and From each return the builder, so the
 * calls can be chained. The non-generic base only contributes a service locator.
 */
using System;
using System.Collections.Generic;
using velneNex.Umbrella.Dependencies;

namespace velneNex.Umbrella.Presentation
{
    /// <summary>
    /// A collection builder resolves what it builds through its service locator.
    /// </summary>
    public interface ICollectionViewModelBuilder : IServiceLocatorProvider
    {
    }

    public interface ICollectionViewModelBuilder<TFrom, TTo> : ICollectionViewModelBuilder
    {
        /// <summary>
        /// The source is given as a provider function rather than a collection, so the builder gets
        /// the collection by calling it.
        /// </summary>
        ICollectionViewModelBuilder<TFrom, TTo> Source(Func<ICollection<TFrom>> provider);
        /// <summary>
        /// The filter is a dependency holding a predicate, not a plain predicate.
        /// </summary>
        ICollectionViewModelBuilder<TFrom, TTo> Filter(IDependency<Func<TTo, bool>> filter);
        ICollectionViewModelBuilder<TFrom, TTo> To(Func<TFrom, TTo> to);
        ICollectionViewModelBuilder<TFrom, TTo> From(Func<TTo, TFrom> from);
        ICollectionViewModelBuilder<TFrom, TTo> To(Action<TTo> to);
    }
}
