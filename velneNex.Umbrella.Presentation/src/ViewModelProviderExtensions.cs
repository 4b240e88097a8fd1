/*
 * Shortcuts over IViewModelProvider.GetReference that take the model from a collection. The first
 * item matching predicate becomes the model. If none matches, an item from factory is added to the
 * collection and the lookup runs once more, returning default if the new item still fails the
 * predicate. The shorter overloads use a predicate that accepts any item and new TModel() as
 * factory, so the first item, or a freshly added one, is used.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;

	public static class ViewModelProviderExtensions
	{
		public static TViewModel GetReference<TModel, TViewModel>(this IViewModelProvider viewModelProvider, Expression<Func<object>> selector, Func<TModel> modelProvider) where TModel : class where TViewModel : IViewModel
		{
			// Passing an empty action rather than null makes a missing model cause a second
			// modelProvider call before default is returned.
			return viewModelProvider.GetReference<TModel, TViewModel>(selector, modelProvider, () => { });
		}

		public static ViewModel<TModel> GetReference<TModel>(this IViewModelProvider viewModelProvider, Expression<Func<object>> selector, Func<ICollection<TModel>> collectionProvider) where TModel : class, new()
		{
			return GetReference<TModel, ViewModel<TModel>>(viewModelProvider, selector, collectionProvider, notUsed => true, () => new TModel());
		}

		public static TViewModel GetReference<TModel, TViewModel>(this IViewModelProvider viewModelProvider, Expression<Func<object>> selector, Func<ICollection<TModel>> collectionProvider) where TModel : class, new() where TViewModel : IViewModel
		{
			return GetReference<TModel, TViewModel>(viewModelProvider, selector, collectionProvider, notUsed => true, () => new TModel());
		}

		public static TViewModel GetReference<TModel, TViewModel>(this IViewModelProvider viewModelProvider, Expression<Func<object>> selector, Func<ICollection<TModel>> collectionProvider, Func<TModel, bool> predicate, Func<TModel> factory) where TModel : class where TViewModel : IViewModel
		{
			return viewModelProvider.GetReference<TModel, TViewModel>(selector, () => collectionProvider().FirstOrDefault(predicate), () => collectionProvider().Add(factory()));
		}
	}
}
