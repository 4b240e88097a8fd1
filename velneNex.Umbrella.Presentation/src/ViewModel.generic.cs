/*
 * Typed view model wrapping a model. New creates a model of ModelType through IModelFactory,
 * initializes it if it is itself a view model, and assigns it. The Model setter attaches the
 * model's context, calls Edit, invalidates the provider and raises change notification, in that
 * order. GetValue yields defaults while no model is set.
 */
using System;
using CommonServiceLocator;
using velneNex.Umbrella.Client.Data.Mapping;
using velneNex.Umbrella.Context;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation
{
	public class ViewModel<TModel> :
		ViewModel,
		IViewModel<TModel>
	{
		void IViewModel.New()
		{
			New();
		}
	   
		public virtual void New()
		{
			IModelFactory modelFactory = ServiceLocator.GetInstance<IModelFactory>();
			TModel model = (TModel)modelFactory.New(ModelType);
			// A model that is itself a view model gets its own New first, so nested view models
			// are initialized in turn.
			model.Maybe<IViewModel>(vm => vm.New());
			Model = model;
		}

		/// <summary>
		/// Subclasses may return a derived type here, but the factory result must still cast to
		/// TModel.
		/// </summary>
		protected virtual Type ModelType
		{
			get { return typeof(TModel); }
		}

		private TModel model;
		public virtual TModel Model
		{
			get { return model; }
			set
			{
				model = value;
				// Models that implement IContextProvider are attached to this view model before
				// Edit runs.
				model.Maybe<IContextProvider>(x => x.AttachTo(this));
				Edit();
				ViewModelProvider.Invalidate();
				OnPropertyChanged();
			}
		}

		object IViewModel.Model
		{
			get { return Model; }
			set
			{
				Model = (TModel)value;

				// The untyped setter adds a full Invalidate after the typed setter; a value that
				// is not a TModel throws on the cast.
				Invalidate();
			}
		}
		
		/// <summary>
		/// Gets the specified value only if a Model is set.
		/// </summary>
		protected override T GetValue<T>(
			System.Linq.Expressions.Expression<Func<T>> selector,
			Func<T> factory)
		{
			// With no model the factory is never called and default(T) is returned, e.g. 0 for int
			// or null for references.
			if (Model != null)
			{
				return base.GetValue(selector, factory);
			}

			return default(T);
		}

		protected virtual void Edit()
		{
		}
	}
}
