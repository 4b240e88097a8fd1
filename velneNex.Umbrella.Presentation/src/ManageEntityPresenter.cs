/*
 * Opens an entity editor view model in one of two ways. The New command resolves a fresh view
 * model from the service locator and calls its New method. The Navigate command resolves one,
 * copies this presenter's Id into it and executes its Load command. Both routes end in NavigateTo,
 * which appends a step keyed by the view model's Id to Path.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;
	using System.Windows.Input;
	using Composite.Navigation;
	using Client.Commands;
	using Entities;
	using Microsoft.Practices.Composite.Events;
	using global::Unity;

	public class ManageEntityPresenter<TEntity, TViewModel> : ViewModel where TEntity : Entity
		where TViewModel : IManageEntityViewModel
	{

		[Dependency]
		public IEventAggregator EventAggregator { get; set; }

		[Dependency]
		public INavigationManager NavigationManager { get; set; }

		/// <summary>
		/// A new path object is built on each read, Root then ITEMS; subclasses may override it to
		/// place editors elsewhere.
		/// </summary>
		public virtual NavigationPath Path
		{
			get { return NavigationPath.Create(NavigationStep.Create("Root")).Add(NavigationStep.Create("ITEMS")); }
		}

		public virtual Guid Id { get; set; }

		public virtual ICommand New
		{
			get
			{
				return CommandProvider.Get(() => New, x => x.Execute(() =>
				{
					var viewModel = this.ServiceLocator.GetInstance<TViewModel>();
					viewModel.New();
					NavigateToNew(viewModel);
				}));
			}
		}

		public virtual ICommand Navigate
		{
			get
			{
				return CommandProvider.Get(() => Navigate, x => x.Execute(() =>
				{
					NavigateToExisting();
				}));
			}
		}

		protected virtual void NavigateToNew(TViewModel viewModel)
		{
			NavigateTo(viewModel, true);
		}

		protected virtual void NavigateToExisting()
		{
			var viewModel = this.ServiceLocator.GetInstance<TViewModel>();
			viewModel.Id = Id;
			viewModel.Load.Execute();
			NavigateTo(viewModel, false);
		}

		protected virtual void NavigateTo(TViewModel viewModel, bool isDirty)
		{
			NavigationManager.Navigate(Path.Add(NavigationStep.Create(viewModel.Id, viewModel)));
			// The dirty flag is set after navigation and after any loading, so a new item always
			// starts dirty and a loaded one clean.
			viewModel.ChangeTracker.IsDirty = isDirty;
		}
	}
}
