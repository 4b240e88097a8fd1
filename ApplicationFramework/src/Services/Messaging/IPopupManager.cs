/*
 * Opens and closes a PopupDisplayStrategy, each returning an asynchronous Unit completion.
 */
using velneNex.Umbrella;

namespace ApplicationFramework.Services.Messaging
{
    public interface IPopupManager
    {
        IAsyncValue<System.Reactive.Unit> Open(PopupDisplayStrategy popup);

        IAsyncValue<System.Reactive.Unit> Close(PopupDisplayStrategy popup);
    }
}
