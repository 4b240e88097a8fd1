/*
 * Keeps a single navigated view for one data object. ViewPath navigates to Path plus a step keyed
 * by Id and Data on first access, or when the earlier view is no longer in its region, and caches
 * the returned path. Navigate re-navigates to that cached path. Close closes it and clears the
 * cache, so the next access opens a new view.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;
	using System.Linq;
	using System.Windows.Input;
	using Composite.Navigation;
	using Client.Commands;
	using global::Unity;

	public class NavigationPresenter<T> : ViewModel
		where T : class
	{
		private Guid id = Guid.NewGuid();
		private T data;
		private NavigationPath path;
		private NavigationPath viewPath;

		[Dependency]
		public INavigationManager NavigationManager { get; set; }

		public virtual Guid Id
		{
			get { return id; }
			set { SetValue(() => Id, ref id, value); }
		}

		public virtual T Data
		{
			// Resolved from the service locator on first read unless a value was set before.
			get { return Lazy.Get(ref data, () => this.ServiceLocator.GetInstance<T>()); }
			set { SetValue(() => Data, ref data, value); }
		}

		public virtual NavigationPath Path
		{
			get { return Lazy.Get(ref path, () => NavigationPath.Create(NavigationStep.Create("Root")).Add(NavigationStep.Create("ITEMS"))); }
			set { SetValue(() => Path, ref path, value); }
		}

		public bool IsViewExisting()
		{
			if (viewPath != null)
			{
				// The last step of a navigated path is cast to ViewNavigationStep, so any other
				// step type throws here.
				var viewStep = (ViewNavigationStep)viewPath.Steps.Last();
				if (viewStep.Region.Views.Contains(viewStep.View))
				{
					return true;
				}
			}

			return false;
		}

		public NavigationPath ViewPath
		{
			get
			{
				if (!IsViewExisting())
				{
					viewPath = NavigationManager.Navigate(Path.Add(NavigationStep.Create(Id, Data)));
				}

				return viewPath;
			}
			private set { viewPath = value; }
		}

		public ICommand Add
		{
			// Only forces ViewPath to be evaluated, which opens the view if needed; the resulting
			// string is discarded.
			get { return CommandProvider.Get(() => Add, builder => builder.Execute(() => ViewPath.ToString())); }
		}

		public ICommand Navigate
		{
			get { return CommandProvider.Get(() => Navigate, x => x.Execute(() => NavigationManager.Navigate(ViewPath))); }
		}

		[Obsolete("Use Navigate")]
		public ICommand Command
		{
			get { return Navigate; }
		}

		public ICommand Close
		{
			get { return CommandProvider.Get(() => Close, x => x.Execute(() =>
			{
				NavigationManager.Close(ViewPath);
				ViewPath = null;
			})); }
		}
	}
}
