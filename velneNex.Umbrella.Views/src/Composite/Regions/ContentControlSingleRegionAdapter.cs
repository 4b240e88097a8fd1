namespace velneNex.Umbrella.Composite.Regions
{
	/// <summary>
	/// Adapter for regions hosted by a ContentControl, which shows a single view.
	/// </summary>
	public class ContentControlSingleRegionAdapter
	{
	}
}
