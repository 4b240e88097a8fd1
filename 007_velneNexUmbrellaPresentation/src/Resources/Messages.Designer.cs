namespace velneNex.Umbrella.Presentation.Resources
{
	using System.Globalization;
	using System.Resources;

	/// <summary>
	/// Strongly typed access to the Messages.resx texts.
	/// </summary>
	public class Messages
	{
		private static ResourceManager resourceManager;

		internal Messages()
		{
		}

		public static ResourceManager ResourceManager
		{
			get
			{
				if (resourceManager == null)
				{
					resourceManager = new ResourceManager("velneNex.Umbrella.Presentation.Resources.Messages", typeof(Messages).Assembly);
				}

				return resourceManager;
			}
		}

		public static CultureInfo Culture { get; set; }
	}
}
