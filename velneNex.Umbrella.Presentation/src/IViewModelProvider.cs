/*
 * Declares how view models are obtained, mostly through a selector expression. Typed collection
 * and manage-collection view models are configured through builder callbacks. An async collection
 * is fed by a Begin/End pair returning entity data. Single view model references accept optional
 * factories and creation callbacks. Invalidate comes in a general form and a selector-scoped form,
 * while CreateReference and CreateDefaultReference take no selector.
 */
using System;
using System.Linq.Expressions;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Dependencies;
using velneNex.Umbrella.Entities;

namespace velneNex.Umbrella.Presentation
{
    public interface IViewModelProvider
    {
        void Invalidate();


        void Invalidate<TViewModel>(Expression<Func<TViewModel>> selector);

        /// <summary>
        /// begin and end follow the Begin/End asynchronous pattern. begin takes an AsyncCallback
        /// and a state object and returns an IAsyncResult, which end turns into an
        /// EntityData&lt;TData&gt; array. The to and from functions convert between TEntity and
        /// TViewModel, and factory supplies new view models.
        /// </summary>
        IAsyncCollectionViewModel<TViewModel> GetAsyncCollection<TViewModel, TEntity, TData>(Expression<Func<IAsyncCollectionViewModel<TViewModel>>> selector, Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, EntityData<TData>[]> end, IDependency<Func<TViewModel, bool>> filter, Func<TEntity, TViewModel> to, Func<TViewModel, TEntity> from, Func<TViewModel> factory)
            where TEntity : Entity;

        IManageCollectionViewModel<TTo> Get<TFrom, TTo>(Expression<Func<IManageCollectionViewModel<TTo>>> selector, Action<IManageCollectionViewModelBuilder<TFrom
            , TTo>> action);


        ICollectionViewModel<TTo> Get<TFrom, TTo>(Expression<Func<ICollectionViewModel<TTo>>> selector, Action<ICollectionViewModelBuilder<TFrom, TTo>> build);

        /// <summary>
        /// These two overloads take an untyped selector plus a model provider; TModel must be a
        /// reference type and TViewModel an IViewModel.
        /// </summary>
        TViewModel GetReference<TModel, TViewModel>(Expression<Func<object>> selector, Func<TModel> modelProvider)
            where TModel : class
            where TViewModel : IViewModel;

        TViewModel GetReference<TModel, TViewModel>(Expression<Func<object>> selector, Func<TModel> modelProvider, Action modelFactory)
            where TModel : class
            where TViewModel : IViewModel;

        TViewModel GetReference<TViewModel>(Expression<Func<TViewModel>> selector)
            where TViewModel : IViewModel;

        TViewModel GetReference<TViewModel>(Expression<Func<TViewModel>> selector, Action<TViewModel> onCreationCompleted)
            where TViewModel : IViewModel;

        TViewModel GetReference<TViewModel>(Expression<Func<TViewModel>> selector, Func<TViewModel> factory)
            where TViewModel : IViewModel;

        TViewModel GetReference<TViewModel>(Expression<Func<TViewModel>> selector, Func<TViewModel> factory, Action<TViewModel> onCreationCompleted)
            where TViewModel : IViewModel;

        /// <summary>
        /// Unlike GetReference, no selector is taken and TViewModel only has to provide a context.
        /// </summary>
        TViewModel CreateReference<TViewModel>(Func<TViewModel> factory) where TViewModel : IContextProvider;

        /// <summary>
        /// The new() constraint requires TViewModel to have a public parameterless constructor.
        /// </summary>
        TViewModel CreateDefaultReference<TViewModel>() where TViewModel : IContextProvider, new();
    }
}
