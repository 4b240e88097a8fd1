/*
 * Builds collection view models through a fluent builder. Source, Filter, To and From store
 * settings and return the builder for chaining. Build wraps the source in a dependency on the
 * given parent, creates the collection through the container and attaches it to the parent's
 * context. When To or From is not set, SafeTo and SafeFrom fall back to view models that implement
 * IViewModel<TFrom>. The extension class adapts plain enumerables and plain filter functions to
 * the builder's dependency-based forms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CommonServiceLocator;
using Unity;
using velneNex.Umbrella.Binding;
using velneNex.Umbrella.Context;
using velneNex.Umbrella.Dependencies;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation
{
	public class CollectionViewModelBuilder<TFrom, TTo> :
		Changeable,
		ICollectionViewModelBuilder<TFrom, TTo>
	{
		public ICollectionViewModel<TTo> Build(
			IViewModel parent,
			IDependency dependency)
		{
			Func<ICollection<TFrom>> provider =
				() =>
				{
					// While the parent has no model the source yields null, and the configured
					// provider is not called at all.
					if (parent.Model == null)
					{
						return null;
					}

					return ProviderValue();
				};
			
			IDependency<ICollection<TFrom>> factory = DependencyFactory.Create(
				provider,
				dependency);

			var collection = Container.BuildUp(new CollectionViewModel<TFrom, TTo>(
				factory,
				FilterValue,
				from =>
				{
					return SafeTo(from);
				},
				SafeFrom));
			// The parent must also implement IContextProvider, or this cast throws.
			collection.AttachTo((IContextProvider)parent);
			
			return collection;
		}

		public Func<ICollection<TFrom>> ProviderValue { get; private set; }
		public IDependency<Func<TTo, bool>> FilterValue { get; private set; }
		public Func<TFrom, TTo> ToValue { get; private set; }
		public Func<TTo, TFrom> FromValue { get; private set; }

		public Action<TTo> ToActionValue { get; private set; }

		public ICollectionViewModelBuilder<TFrom, TTo> Source(Func<ICollection<TFrom>> provider)
		{
			ProviderValue = provider;
			return this;
		}

		public ICollectionViewModelBuilder<TFrom, TTo> Filter(IDependency<Func<TTo, bool>> filter)
		{
			FilterValue = filter;
			return this;
		}
		
		public ICollectionViewModelBuilder<TFrom, TTo> To(Func<TFrom, TTo> to)
		{
			ToValue = to;
			return this;
		}

		public ICollectionViewModelBuilder<TFrom, TTo> From(Func<TTo, TFrom> from)
		{
			FromValue = from;
			return this;
		}

		/// <summary>
		/// This overload sets only the per-item hook and leaves ToValue untouched, so both can be
		/// used together.
		/// </summary>
		public ICollectionViewModelBuilder<TFrom, TTo> To(Action<TTo> onTo)
		{
			ToActionValue = onTo;
			return this;
		}

		protected virtual TTo SafeTo(TFrom from)
		{
			TTo to = default(TTo);

			if (ToValue == null)
			{
				// Without To(), TTo must implement IViewModel<TFrom>. An instance is resolved from
				// ServiceLocator and gets the source item as its Model; for example, a TFrom item
				// becomes a fresh TTo whose Model is that item.
				if (typeof(TTo).Is<IViewModel<TFrom>>())
				{
					IViewModel<TFrom> vm = ServiceLocator.GetInstance<TTo>() as IViewModel<TFrom>;
					vm.Model = from;
					to = (TTo)vm;
				}
				else
				{
					throw new InvalidOperationException("Must call .To()");
				}
			}
			else
			{
				to = ToValue(from);
			}

			// The optional hook runs after either conversion path, so every created item passes
			// through it.
			if (ToActionValue != null)
			{
				ToActionValue(to);
			}

			return to;
		}
		
		protected virtual TFrom SafeFrom(TTo to)
		{
			if (FromValue == null)
			{
				// Without From(), the reverse mapping reads the source item back from the view
				// model's Model.
				var vm = to as IViewModel<TFrom>;
				if (vm == null)
				{
					throw new InvalidOperationException("Must call .From()");
				}
				return vm.Model;
			}

			return FromValue(to);
		}
	}

	public static class CollectionViewModelProviderExtensions
	{
		public static ICollectionViewModelBuilder<TFrom, TTo> Source<TFrom, TTo>(
			this ICollectionViewModelBuilder<TFrom, TTo> builder,
			Func<IEnumerable<TFrom>> provider)
			where TTo : IViewModel<TFrom>
		{
			// The sequence is materialized with ToList on every call, because the builder needs an
			// ICollection.
			return builder.Source(() => provider().ToList());
		}

		public static ICollectionViewModelBuilder<TFrom, TTo> Filter<TFrom, TTo>(
			this ICollectionViewModelBuilder<TFrom, TTo> builder,
			Func<TTo, bool> filter)
		{
			return Filter(builder, filter, instance: null);
		}

		public static ICollectionViewModelBuilder<TFrom, TTo> Filter<TFrom, TTo>(
			this ICollectionViewModelBuilder<TFrom, TTo> builder,
			Func<TTo, bool> filter,
			object instance)
		{
			// The filter depends on the instance only when it implements INotifyPropertyChanged; a
			// null or any other instance yields a filter with no dependency.
			var factory = builder.ServiceLocation().GetInstance<IDependencyFactory>();
			var notify = instance as INotifyPropertyChanged;
			var filters = factory.Create(filter,
				notify == null ? null : factory.Create(notify));

			return builder.Filter(filters);
		}
	}
}
