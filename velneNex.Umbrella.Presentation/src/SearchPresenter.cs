/*
 * Adapts the entity presenter to a search list, taking Id from the model of the search's current
 * item. When nested, choosing an existing item publishes it to the navigation context, closes that
 * context and reactivates the parent. Creating a new item opens a child context, and whatever the
 * child publishes closes it. A null result reactivates this context, and any other result is
 * forwarded to the parent. Outside nesting, the base navigation is used.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;
	using System.Windows.Input;
	using Composite.Navigation;
	using Client.Commands;
	using Entities;
	using global::Unity;

	public class SearchPresenter<TEntity, TViewModel, TSearchViewModel> : ManageEntityPresenter<TEntity, TViewModel> 
		where TEntity : Entity
		where TViewModel : IManageEntityViewModel
		where TSearchViewModel : ICollectionViewModelProvider
	{
		[Dependency]
		public TSearchViewModel Search { get; set; }

		public override Guid Id
		{
			get { return ((IViewModel<TEntity>)Search.Items.Current).Model.Id; }
		}

		public virtual ICommand Cancel
		{
			get
			{
				return CommandProvider.Get(() => Cancel, x => x.Execute(() =>
				{
					NavigationContext.Publish(null);
					NavigationContext.Close();
					NavigationContext.Parent.Activate();
				}));
			}
		}

		protected override void NavigateToNew(TViewModel viewModel)
		{
			if (IsNested)
			{
				// The child context is keyed by Id, the current search item's id, not by the new
				// view model's id.
				var context = NavigationContext.Navigate(Id, viewModel);
				context
					.Subscribe(x =>
					{
						context.Close();

						if (x == null)
						{
							NavigationContext.Activate();
						}
						else
						{
							NavigationContext.Publish(x);
							NavigationContext.Parent.Activate();
						}
					});
			}
			else
			{
				base.NavigateToNew(viewModel);
			}
		}

		protected override void NavigateToExisting()
		{
			if (IsNested)
			{
				NavigationContext.Publish(Search.Items.Current).Close();
				NavigationContext.Parent.Activate();
			}
			else
			{
				base.NavigateToExisting();
			}
		}
	}
}
