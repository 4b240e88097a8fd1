namespace velneNex.Umbrella.Composite.Navigation
{
	/// <summary>
	/// Opens and closes the views along navigation paths.
	/// </summary>
	public interface INavigationManager
	{
		/// <summary>
		/// Shows the view at the end of the path and returns the path that reached it, whose last
		/// step is a ViewNavigationStep.
		/// </summary>
		NavigationPath Navigate(NavigationPath path);

		void Close(NavigationPath path);
	}
}
