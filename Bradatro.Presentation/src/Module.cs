/*
 * Registers the presentation layer's page view model registry in a Unity container;
 * InitializeChild does nothing.
 */
using ApplicationFramework;
using ApplicationFramework.Presentation;
using velneNex.Umbrella.Presentation.Navigation;
using velneNex.Umbrella.Presentation.Light;
using Bradatro.Entities;
using Unity;

namespace Bradatro.Presentation
{
    public static class Module
    {
        /// <summary>
        /// Registers the page view model registry for ApplicationPages, with views looked up under
        /// "Bradatro.Views".
        /// </summary>
        public static void InitializeCore(IUnityContainer container)
        {
            // The navigation controller must already be registered in the container, because it is
            // resolved here to build the registry.
            var registry = new ViewModelRegistry<ApplicationPages>(container.Resolve<INavigationController<ApplicationPages>>(), "Bradatro.Views");
            container.RegisterInstance<IViewModelRegistry<ApplicationPages>>(registry);

            // Adds the async value view model provider as an extension on the registry's view
            // models.
            registry.RegisterExtension(v => v.AsyncValueViewModelProvider());
        }

        public static void InitializeChild(IUnityContainer container, string childContainerId)
        {           
        }
    }
}
