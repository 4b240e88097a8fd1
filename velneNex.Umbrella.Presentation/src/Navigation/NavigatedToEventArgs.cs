using System;
using System.Windows.Navigation;

namespace velneNex.Umbrella.Presentation.Navigation
{
	/// <summary>
	/// Raised after navigation has completed, so it cannot be cancelled, unlike
	/// NavigatingToEventArgs.
	/// </summary>
	public class NavigatedToEventArgs<T> : EventArgs
	{
		public NavigatedToEventArgs(NavigationEventArgs navigationEventArgs, NavigationMode navigationMode, T page, T source)
		{
			this.NavigationEventArgs = navigationEventArgs;
			this.NavigationMode = navigationMode;
			this.Page = page;
			this.Source = source;
		}

		/// <summary>
		/// Gets the initial navigation event data, as reported by the underlying Frame.
		/// </summary>
		/// <returns>The navigation data.</returns>
		public NavigationEventArgs NavigationEventArgs { get; private set; }

		/// <summary>
		/// Gets the root element of the object that is being navigated from.
		/// </summary>
		public T Source { get; private set; }

		/// <summary>
		/// Gets the root element of the object that is being navigated to.
		/// </summary>
		public T Page { get; private set; }

		/// <summary>
		/// Gets the mode (to, from, back, etc.) of the current navigation.
		/// </summary>
		public NavigationMode NavigationMode { get; private set; }
	}
}
