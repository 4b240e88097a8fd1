/*
 * Wraps a NavigatingCancelEventArgs together with typed source and target pages, reading Mode and
 * Cancel from the wrapped args and writing Cancel back to them.
 */
using System.Windows.Navigation;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Navigation
{
	public class NavigatingEventArgs<TPage>
	{
		private readonly NavigatingCancelEventArgs _sourceArgs;

        public NavigatingEventArgs(NavigatingCancelEventArgs sourceArgs, TPage source, TPage target)
		{
		    Source = source;
		    Target = target;
			_sourceArgs = sourceArgs;
		}

	    public TPage Source { get; private set; }

	    public TPage Target { get; private set; }
	    
	    public NavigationMode? Mode
	    {
	        get { return _sourceArgs.SelectOrDefault(args => (NavigationMode?)args.NavigationMode); }
	    }

	    public bool Cancel
		{
		    // Passes true as the default value to SelectOrDefault.
		    get { return _sourceArgs.SelectOrDefault(args => args.Cancel, true); }
		    set { _sourceArgs.Maybe(args => args.Cancel = value); }
		}
	}
}
