using System.Reflection;
using Microsoft.Practices.Composite.Modularity;
using velneNex.Umbrella.Async;
using velneNex.Umbrella.Composite;
using Microsoft.Practices.Composite.Presentation.Regions;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Unity;
using velneNex.Umbrella.Composite.Regions;
using velneNex.Umbrella.Presentation.Localization;
using velneNex.Umbrella.Views.Localization;

namespace velneNex.Umbrella.Views
{
	public class Module : Injectable, IModule
	{
		#region IModule Members

		/// <summary>
		/// Gets or sets the registry.
		/// </summary>
		/// <value>The registry.</value>
		[Dependency]
		public IRegionAdapterRegistry Registry { get; set; }

		/// <summary>
		/// When overridden in a derived class, performs module tasks related
		///                 to global initialization and registration.
		/// </summary>
		public void Initialize()
		{
		    // DispatcherAsyncService is registered as the IAsyncService mapping before any region
		    // adapter is resolved from the container.
		    Container.RegisterType<IAsyncService, DispatcherAsyncService>();

			// Selector is registered before ItemsControl, its base type, so each region host uses
			// the adapter made for its exact type.
			Registry.Register(typeof(Selector), Container.Resolve<SelectorRegionAdapter>());
			Registry.Register(typeof(ItemsControl), Container.Resolve<ItemsControlRegionAdapter>());
			Registry.Register(typeof(ContentControl), Container.Resolve<ContentControlSingleRegionAdapter>());			

		}

		#endregion
	}
}
