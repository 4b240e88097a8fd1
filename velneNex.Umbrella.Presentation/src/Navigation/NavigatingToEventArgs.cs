/*
 * Event data for a navigation about to happen, wrapping the framework's cancelable args so that
 * setting IsCanceled writes straight through to their Cancel flag and NavigationMode reads theirs.
 */
using System;
using System.Windows.Navigation;

namespace velneNex.Umbrella.Presentation.Navigation
{
	public class NavigatingToEventArgs<T> : EventArgs
	{
		readonly NavigatingCancelEventArgs _navigationEventArgs;

		public NavigatingToEventArgs(NavigatingCancelEventArgs navigationEventArgs, T source, T page)
		{
			this._navigationEventArgs = navigationEventArgs;
			this.Page = page;
			this.Source = source;
		}

		public bool IsCanceled
		{
			get { return this._navigationEventArgs.Cancel; }
			set { this._navigationEventArgs.Cancel = value; }
		}

		public T Page { get; private set; }

		public T Source { get; private set; }

		public NavigationMode NavigationMode { get { return this._navigationEventArgs.NavigationMode; } }
	}
}
