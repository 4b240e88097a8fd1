/*
 * Base view model that supplies command, context, navigation and service access. Context and
 * ViewModelProvider are created lazily on first read. NavigationContext and IsNested are derived
 * from the context. GetService caches resolved services by the member name of the selector. As an
 * IViewModel, a plain ViewModel is its own model and supports neither New nor setting Model.
 * Invalidate additionally refreshes the view model provider when the invalidated value is itself a
 * view model.
 */
using System;
using System.Linq.Expressions;
using CommonServiceLocator;
using Unity;
using velneNex.Umbrella.Binding;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Client.Data.Mapping;
using velneNex.Umbrella.Composite.Navigation;
using velneNex.Umbrella.Context;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Dependencies;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Contract;
using velneNex.Umbrella.Presentation.Commands;
using System.Collections.Generic;

namespace velneNex.Umbrella.Presentation
{
	public class ViewModel :
		Bindable,
		IDisposable, IViewModel,
		IContextProvider
	{
		[Dependency]
		public ICommandProvider CommandProvider { get; set; }

		private IContext context;
		public virtual IContext Context
		{
			get
			{
				return Lazy.Get(ref context, () =>
				{
					// OnAttachedTo is handed to the context as a callback; subclasses override it
					// to react when attached.
					return new ServiceLocatorContext(this, OnAttachedTo);
				});
			}
		}

		protected virtual void OnAttachedTo()
		{
		}

		private IViewModelProvider viewModelProvider;
		public IViewModelProvider ViewModelProvider
		{
			get { return Lazy.Get(ref viewModelProvider, CreateViewModelProvider); }
		}

		public NavigationContext NavigationContext
		{
			get
			{
				// Resolved from Context on every read rather than stored.
				return Context.GetInstance<NavigationContext>();
			}
		}
		
		private readonly Dictionary<string, object> services = new Dictionary<string, object>();
		protected virtual TService GetService<TService>(Expression<Func<TService>> selector)
		{
			// Entries are keyed by the selector's member name, e.g. () => Orders is stored under
			// "Orders", so later calls with that name return the first instance.
			return (TService)services.FindOrCreate(selector.GetMemberName(), () =>
			{
				return ServiceLocator.GetInstance<TService>();
			});
		}

		public bool IsNested
		{
			get { return NavigationContext != null && NavigationContext.Parent != null; }
		}

		public void Dispose()
		{
			// Disposes whatever CommandProvider.Extensions() returns; CommandProvider must already
			// be injected.
			CommandProvider.Extensions().Dispose();
		}

		#region ..
		/// <summary>
		/// Creates the <see cref="IViewModelProvider"/> the first time 
		/// the <see cref="ViewModelProvider"/> property is accessed.
		/// </summary>
		protected virtual IViewModelProvider CreateViewModelProvider()
		{
			// BuildUp injects dependencies into a provider bound to this view model.
			return Container.BuildUp<ViewModelProvider>(new ViewModelProvider(this));
		}
		#endregion

		#region IViewModel Members

		void IViewModel.New()
		{
			throw new NotSupportedException();
		}

		object IViewModel.Model
		{
			get
			{
				return this;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		#endregion
		
		override public void Invalidate<T>(Expression<Func<T>> selector)
		{
			// For view model types the provider is invalidated before the base call; all other
			// types go only to the base.
			if (typeof(IViewModel).IsAssignableFrom(typeof(T)))
			{
				ViewModelProvider.Invalidate(selector);
				
				base.Invalidate(selector);
				return;
			}

			base.Invalidate(selector);
		}
	}
}
