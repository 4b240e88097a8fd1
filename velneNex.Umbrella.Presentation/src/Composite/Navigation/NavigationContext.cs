namespace velneNex.Umbrella.Composite.Navigation
{
	using System;
	using System.Reactive.Subjects;

	/// <summary>
	/// The navigation a view model was opened by. Navigate opens a child navigation whose published
	/// results reach the child's subscribers; Parent is the navigation that opened this one.
	/// </summary>
	public class NavigationContext : IObservable<object>
	{
		private readonly INavigationManager navigationManager;
		private readonly Subject<object> results = new Subject<object>();

		public NavigationContext(INavigationManager navigationManager, NavigationPath path, NavigationContext parent)
		{
			this.navigationManager = navigationManager;
			Path = path;
			Parent = parent;
		}

		public NavigationPath Path { get; private set; }

		public NavigationContext Parent { get; private set; }

		public NavigationContext Publish(object result)
		{
			results.OnNext(result);
			return this;
		}

		public void Activate()
		{
			Path = navigationManager.Navigate(Path);
		}

		public void Close()
		{
			navigationManager.Close(Path);
			results.OnCompleted();
		}

		public NavigationContext Navigate(Guid id, object model)
		{
			var path = navigationManager.Navigate(Path.Add(NavigationStep.Create(id, model)));
			return new NavigationContext(navigationManager, path, this);
		}

		public IDisposable Subscribe(IObserver<object> observer)
		{
			return results.Subscribe(observer);
		}
	}
}
