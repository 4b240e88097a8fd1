namespace velneNex.Umbrella.Composite.Navigation
{
	using Microsoft.Practices.Composite.Regions;

	/// <summary>
	/// A step that has been shown: the view made for it and the region holding that view.
	/// </summary>
	public class ViewNavigationStep : NavigationStep
	{
		public ViewNavigationStep(NavigationStep step, object view, IRegion region)
			: base(step.Name, step.Id, step.Model)
		{
			View = view;
			Region = region;
		}

		public object View { get; private set; }

		public IRegion Region { get; private set; }
	}
}
