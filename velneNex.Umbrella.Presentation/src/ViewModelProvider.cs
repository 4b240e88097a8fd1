/*
 * Caches child view models of Parent under the member name of a selector expression, in four
 * dictionaries: async collections, managed collections, plain collections and single references.
 * Each getter builds its item on the first request for a name and returns the cached one
 * afterwards. Invalidate with a selector drops that name from every cache so the next get rebuilds
 * it. Invalidate without arguments clears only references and raises a change notification. The
 * async-collection getter and the model-based reference getter return null or default when
 * Parent.Model is null.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using Binding;
	using Context;
	using Data.Contract;
	using Dependencies;
	using Entities;
	using Extensions;
	using global::Unity;

	public class ViewModelProvider : Changeable, IViewModelProvider
	{
		/// <summary>
		/// All caches are keyed by member name only, so two selectors naming members with the same
		/// name share one entry.
		/// </summary>
		private Dictionary<string, IAsyncCollectionViewModel> asyncCollections = new Dictionary<string, IAsyncCollectionViewModel>();
		private Dictionary<string, IManageCollectionViewModel> collectionModels = new Dictionary<string, IManageCollectionViewModel>();
		private Dictionary<string, ICollectionViewModel> collections = new Dictionary<string, ICollectionViewModel>();
		public Dictionary<string, object> references = new Dictionary<string, object>();

		public ViewModelProvider(IViewModel parent)
		{
			Parent = parent;
		}

		public IViewModel Parent { get; private set; }

		public void Invalidate()
		{
			references.Clear();
			OnPropertyChanged();
		}

		public void Invalidate<TViewModel>(Expression<Func<TViewModel>> selector)
		{
			var key = selector.GetMemberName();

			if (asyncCollections.ContainsKey(key))
			{
				asyncCollections.Remove(key);
			}

			if (collectionModels.ContainsKey(key))
			{
				collectionModels.Remove(key);
			}

			if (collections.ContainsKey(key))
			{
				collections.Remove(key);
			}

			if (references.ContainsKey(key))
			{
				references.Remove(key);
			}
		}

		public IAsyncCollectionViewModel<TViewModel> GetAsyncCollection<TViewModel, TEntity, TData>(Expression<Func<IAsyncCollectionViewModel<TViewModel>>> selector, Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, EntityData<TData>[]> end, IDependency<Func<TViewModel, bool>> filter, Func<TEntity, TViewModel> to, Func<TViewModel, TEntity> from, Func<TViewModel> factory) where TEntity : Entity
		{
			if (Parent.Model == null)
			{
				return null;
			}

			// Once an entry exists, arguments of later calls for that name are ignored; a new
			// collection is built up by the container so its dependencies are injected.
			return asyncCollections.FindOrCreate(selector.GetMemberName(), () => Container.BuildUp(new AsyncCollectionViewModel<TViewModel, TEntity, TData>(begin, end, filter, to, from))) as IAsyncCollectionViewModel<TViewModel>;
		}

		public IManageCollectionViewModel<TTo> Get<TFrom, TTo>(Expression<Func<IManageCollectionViewModel<TTo>>> selector, Action<IManageCollectionViewModelBuilder<TFrom, TTo>> action)
		{
			return collectionModels.FindOrCreate(selector.GetMemberName(), () =>
			{
				// The builder comes from the service locator, action configures it, and Build then
				// wires the result to Parent and this provider.
				var builder = this.ServiceLocator.GetInstance<ManageCollectionViewModelBuilder<TFrom, TTo>>();
				action(builder);
				return builder.Build(Parent, this);
			}) as IManageCollectionViewModel<TTo>;
		}

		public ICollectionViewModel<TTo> Get<TFrom, TTo>(Expression<Func<ICollectionViewModel<TTo>>> selector, Action<ICollectionViewModelBuilder<TFrom, TTo>> action)
		{
			return collections.FindOrCreate(selector.GetMemberName(), () =>
			{
				var builder = this.ServiceLocator.GetInstance<CollectionViewModelBuilder<TFrom, TTo>>();
				action(builder);
				return builder.Build(Parent, this);
			}) as ICollectionViewModel<TTo>;
		}

		public TViewModel GetReference<TModel, TViewModel>(Expression<Func<object>> selector, Func<TModel> modelProvider) where TModel : class where TViewModel : IViewModel
		{
			return GetReference<TModel, TViewModel>(selector, modelProvider, null);
		}

		public TViewModel GetReference<TModel, TViewModel>(Expression<Func<object>> selector, Func<TModel> modelProvider, Action modelFactory) where TModel : class where TViewModel : IViewModel
		{
			if (Parent.Model == null)
			{
				return default(TViewModel);
			}

			return (TViewModel)references.FindOrCreate(selector.GetMemberName(), () =>
			{
				// If modelProvider yields null and a modelFactory is given, the factory runs once
				// and modelProvider is asked again. With still no model, default is returned
				// instead of a view model.
				TModel model = modelProvider();

				if (model == null && modelFactory != null)
				{
					modelFactory();
					model = modelProvider();
				}

				if (model == null)
				{
					return default(TViewModel);
				}

				var result = this.ServiceLocator.GetInstance<TViewModel>();
				result.Model = model;

				result.AttachTo(Parent);

				return result;
			});
		}

		public TViewModel GetReference<TViewModel>(Expression<Func<TViewModel>> selector) where TViewModel : IViewModel
		{
			return GetReference(selector, () => this.ServiceLocator.GetInstance<TViewModel>());
		}

		public TViewModel GetReference<TViewModel>(Expression<Func<TViewModel>> selector, Action<TViewModel> onCreationCompleted) where TViewModel : IViewModel
		{
			return GetReference(selector, () => this.ServiceLocator.GetInstance<TViewModel>(), onCreationCompleted);
		}

		public TViewModel GetReference<TViewModel>(Expression<Func<TViewModel>> selector, Func<TViewModel> factory) where TViewModel : IViewModel
		{
			return GetReference(selector, factory, null);
		}

		public TViewModel GetReference<TViewModel>(Expression<Func<TViewModel>> selector, Func<TViewModel> factory, Action<TViewModel> onCreationCompleted) where TViewModel : IViewModel
		{
			// Records whether the factory lambda ran during this call, so onCreationCompleted
			// fires only when the entry is first created, not on cache hits.
			var created = false;

			var result = (TViewModel)references.FindOrCreate(selector.GetMemberName(), () =>
			{
				created = true;
				return CreateReference(factory);
			});

			if (created && onCreationCompleted != null)
			{
				onCreationCompleted(result);
			}

			return result;
		}

		public TViewModel CreateReference<TViewModel>(Func<TViewModel> factory) where TViewModel : IContextProvider
		{
			// BuildUp injects container dependencies into the factory's instance before it is
			// attached to Parent as its context.
			var result = Container.BuildUp(factory());
			result.AttachTo(Parent);
			return result;
		}

		public TViewModel CreateDefaultReference<TViewModel>() where TViewModel : IContextProvider, new()
		{
			return CreateReference(() =>
			{
				// For a reference type the default is null, so a new instance is made. For a value
				// type the default is non-null and is returned as is, which gives the same result
				// as new TViewModel().
				return default(TViewModel) != null
					? default(TViewModel)
					: new TViewModel();
			});
		}
	}
}
