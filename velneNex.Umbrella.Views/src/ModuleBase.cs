using velneNex.Umbrella.Views.Localization;
using velneNex.Umbrella.Views.Messaging.Prompt;
using velneNex.Umbrella.Composite.Views;
using System.Collections.Concurrent;
using velneNex.Umbrella.Composite;
using velneNex.Umbrella.Presentation.Localization;
using Unity;
using velneNex.Umbrella.Presentation.Resources;

namespace velneNex.Umbrella.Views
{
	/// <summary>
	/// Serves as a base class for modules that take care of common registrations.
	/// </summary>
	public class ModuleBase : velneNex.Umbrella.Composite.ModuleBase
	{
		/// <summary>
		/// Gets or sets the registry.
		/// </summary>
		/// <value>The registry.</value>
		[Dependency]
		public IResourceRegistry ResourceRegistry { get; set; }

		/// <summary>
		/// Gets or sets the registry.
		/// </summary>
		/// <value>The registry.</value>
		[Dependency]
		public IViewRegistry Registry { get; set; }

		

		/// <summary>
		/// Initializes this module. Outside of the most extreme cases, this
		/// should be the only method needed in a derived class.
		/// </summary>
		public virtual void Initialize()
		{
		}
	}
}
