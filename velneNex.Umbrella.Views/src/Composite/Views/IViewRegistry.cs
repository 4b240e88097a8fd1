namespace velneNex.Umbrella.Composite.Views
{
	/// <summary>
	/// Registry of the views of the modules.
	/// </summary>
	public interface IViewRegistry
	{
	}
}
