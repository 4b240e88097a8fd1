/*
 * A fluent builder that wraps the base collection view model in a ManageCollectionViewModel that
 * can add and remove items. Factory, OnCreated, OnRemoved, CanAdd and CanRemove each store a
 * setting and return the builder for chaining. Build copies CanAdd, CanRemove and OnRemoved onto
 * the new view model, but items are created later through SafeFactory and OnCreatedValue.
 */
using System;
using Unity;
using velneNex.Umbrella.Dependencies;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation
{
    public class ManageCollectionViewModelBuilder<TFrom, TTo> : CollectionViewModelBuilder<TFrom, TTo>, IManageCollectionViewModelBuilder<TFrom, TTo>
    {
        public Func<TTo> FactoryValue
        {
            get;
            private set;
        }

		public Action<TTo> OnCreatedValue
		{
			get;
			private set;
		}

		public Action<TTo> OnRemovedValue
		{
			get;
			private set;
		}

		public Func<IDependency<bool>> CanAddValue
		{
			get;
			private set;
		}

		public Func<IDependency<bool>> CanRemoveValue
		{
			get;
			private set;
		}

		#region IImplementBuilder Members
		public IManageCollectionViewModel<TTo> Build(IViewModel parent, IDependency dependency)
		{
			// The base class builds the inner collection view model, and the container builds up
			// the wrapper around it.
			var innerViewModel = base.Build(parent, dependency);
			var viewModel = this
				.Container
				.BuildUp<ManageCollectionViewModel<TTo>>
				(
					new ManageCollectionViewModel<TTo>
					(
						innerViewModel,
						() =>
						{
							// FactoryValue and OnCreatedValue are read each time an item is
							// created, not when Build runs, so changing them afterwards affects
							// view models already built.
							var item = this.SafeFactory();

							if (OnCreatedValue != null)
							{
								OnCreatedValue(item);
							}

							return item;
						}
					)
				);

            CanAddValue.Maybe(canAdd => viewModel.CanAdd = canAdd);
            CanRemoveValue.Maybe(canRemove => viewModel.CanRemove = canRemove);
            OnRemovedValue.Maybe(onRemoved => viewModel.OnRemoved = onRemoved);

			// The inner view model is attached to the wrapper, then the wrapper to the parent.
			innerViewModel.AttachTo(viewModel);
			viewModel.AttachTo(parent);

			return viewModel;
		}
		#endregion

        #region IManageImplementBuilder Members
        public IManageCollectionViewModelBuilder<TFrom, TTo> Factory(Func<TTo> factory)
        {
            FactoryValue = factory;
            return this;
        }

        public IManageCollectionViewModelBuilder<TFrom, TTo> OnCreated(Action<TTo> onCreated)
        {
            OnCreatedValue = onCreated;
            return this;
        }

		public IManageCollectionViewModelBuilder<TFrom, TTo> OnRemoved(Action<TTo> onRemoved)
		{
			OnRemovedValue = onRemoved;
			return this;
		}

		public IManageCollectionViewModelBuilder<TFrom, TTo> CanAdd(Func<IDependency<bool>> canAdd)
		{
            CanAddValue = canAdd;
			return this;
		}

		public IManageCollectionViewModelBuilder<TFrom, TTo> CanRemove(Func<IDependency<bool>> canRemove)
		{
            CanRemoveValue = canRemove;
			return this;
		}
        #endregion

		/// <summary>
		/// Without a factory, a TTo that implements IViewModel is resolved from ServiceLocator and
		/// New() is called on it; any other TTo throws InvalidOperationException.
		/// </summary>
		protected virtual TTo SafeFactory()
		{
			if (FactoryValue == null)
			{
				if (typeof(TTo).Is<IViewModel>())
				{
					var newItem = ServiceLocator.GetInstance<TTo>() as IViewModel;

					newItem.New();

					return (TTo)newItem;
				}
				else
				{
					throw new InvalidOperationException("Must call .Factory()");
				}
			}

			return this.FactoryValue();
		}
    }
}
