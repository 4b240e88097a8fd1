/*
 * Loads entities through an asynchronous begin/end pair and shows them as a filtered collection of
 * view models. The Load command runs Begin and End through the command provider. Its callback
 * turns each returned EntityData record into an entity with UnitOfWork and replaces Entities with
 * the results. Items is built in OnInjected as a CollectionViewModel. Its source reads Entities
 * each time it is evaluated and is tied to this view model. It maps entities with To and From and
 * applies Filter. Injection must therefore run before Items or Load is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Unity;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Client.Data.Mapping;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Dependencies;
using velneNex.Umbrella.Entities;

namespace velneNex.Umbrella.Presentation
{
	public class AsyncCollectionViewModel<TViewModel, TEntity, TData> :
		ViewModel, 
		IAsyncCollectionViewModel<TViewModel>
		where TEntity : Entity
	{
		public AsyncCollectionViewModel(
			Func<AsyncCallback, object, IAsyncResult> begin,
			Func<IAsyncResult, EntityData<TData>[]> end,
			IDependency<Func<TViewModel, bool>> filter,
			Func<TEntity, TViewModel> to,
			Func<TViewModel, TEntity> from)
		{
			Begin = begin;
			End = end;
			Filter = filter;
			To = to;
			From = from;
		}
		
		[Dependency]
		public IUnitOfWork UnitOfWork { get; set; }
		
		protected override void OnInjected()
		{
			base.OnInjected();
			// Items is created here, after injection, because it needs Container; before this runs
			// Items is null.
			Items = Container.BuildUp<CollectionViewModel<TEntity, TViewModel>>(new CollectionViewModel<TEntity, TViewModel>(
				DependencyFactory.Create<ICollection<TEntity>>(
				() => Entities,
				DependencyFactory.Create(this)),
				Filter, To, From));
		}

		public Func<AsyncCallback, object, IAsyncResult> Begin { get; private set; }
		public Func<IAsyncResult, EntityData<TData>[]> End { get; private set; }
		public IDependency<Func<TViewModel, bool>> Filter { get; private set; }
		public Func<TEntity, TViewModel> To { get; private set; }
		public Func<TViewModel, TEntity> From { get; private set; }
		public ICollectionViewModel<TViewModel> Items { get; private set; }
		public IDependency<ICollection<TEntity>> Dependency { get; private set; }

		ICollectionViewModel IAsyncCollectionViewModel.Items
		{
			get { return Items; }
		}

		public IAsyncCommand Load
		{
			get
			{
				// The () => Load expression identifies this command to the provider, and the same
				// Begin/End pair is used for every run.
				return CommandProvider.Get<EntityData<TData>[]>(
					() => Load,
					x => x.Begin(Begin).End(End).Callback(data =>
					{
						// UnitOfWork must already be injected here; the whole collection is
						// replaced through SetValue rather than merged.
						Entities = data.Select(d => UnitOfWork.ToEntity<TEntity, TData>(d)).ToArray();
					}));
			}
		}

		private ICollection<TEntity> entities;
		public ICollection<TEntity> Entities
		{
			get
			{
				return entities;
			}

			set
			{
				SetValue(() => Entities, ref entities, value);
			}
		}
	}
}
