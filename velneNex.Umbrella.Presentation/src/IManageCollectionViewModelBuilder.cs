/*
 * Extends the collection builder with settings for managing items. These cover a factory for new
 * TTo items, callbacks on creation and on removal, and providers of boolean dependencies for
 * adding and removing.
 */
using System;
using velneNex.Umbrella.Dependencies;

namespace velneNex.Umbrella.Presentation
{
    public interface IManageCollectionViewModelBuilder<TFrom, TTo> : ICollectionViewModelBuilder<TFrom, TTo>, ICollectionViewModelBuilder
    {
        /// <summary>
        /// These methods return the manage builder, but the inherited ones return the base builder
        /// type. Call these earlier in a chain, or the manage methods are no longer reachable.
        /// </summary>
        IManageCollectionViewModelBuilder<TFrom, TTo> Factory(Func<TTo> factory);

        IManageCollectionViewModelBuilder<TFrom, TTo> OnCreated(Action<TTo> onCreated);

        IManageCollectionViewModelBuilder<TFrom, TTo> OnRemoved(Action<TTo> onRemoved);

        IManageCollectionViewModelBuilder<TFrom, TTo> CanAdd(Func<IDependency<bool>> canAdd);

        IManageCollectionViewModelBuilder<TFrom, TTo> CanRemove(Func<IDependency<bool>> canRemove);
    }
}
