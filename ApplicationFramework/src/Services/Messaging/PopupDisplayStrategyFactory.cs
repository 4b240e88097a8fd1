using System.Windows;
using System.Windows.Controls.Primitives;
using ApplicationFramework.Contracts.Messaging;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;

namespace ApplicationFramework.Services.Messaging
{
    /// <summary>
    /// Shows each view in a popup centred on the shell root. All popups share one modal manager,
    /// so only the latest is visible and the root is dimmed while any is open.
    /// </summary>
    public class PopupDisplayStrategyFactory : IAsyncMessaginServiceDisplayStrategyFactory
    {
        private readonly UIElement _shellRoot;
        private readonly SingleModalPopupManager _popupManager;

        public PopupDisplayStrategyFactory(ISchedulers schedulers, Window shell, UIElement shellRoot)
        {
            _shellRoot = shellRoot;
            _popupManager = new SingleModalPopupManager(schedulers, shell, shellRoot);
        }

        public IAsyncMessaginServiceDisplayStrategy Create(ISchedulers schedulers, FrameworkElement element)
        {
            // Popups are WPF elements, so they are built on the dispatcher.
            var popup = AsyncValue.DeferredStart(() => new Popup
                {
                    Child = element,
                    PlacementTarget = _shellRoot,
                    Placement = PlacementMode.Center,
                    AllowsTransparency = true,
                    StaysOpen = true
                }, schedulers.Dispatcher);

            return new PopupDisplayStrategy(_popupManager, popup, schedulers.ThreadPool);
        }
    }
}
