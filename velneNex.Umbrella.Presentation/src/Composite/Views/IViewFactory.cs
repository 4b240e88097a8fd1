namespace velneNex.Umbrella.Composite.Views
{
	/// <summary>
	/// Creates the view that shows a model.
	/// </summary>
	public interface IViewFactory
	{
		object Create(object model);
	}
}
