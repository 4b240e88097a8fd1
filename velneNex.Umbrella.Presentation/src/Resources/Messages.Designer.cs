namespace velneNex.Umbrella.Presentation.Resources
{
	/// <summary>
	/// Names the Messages.resx texts for the resource registry.
	/// </summary>
	public class Messages
	{
		internal Messages()
		{
		}
	}
}
