using ApplicationFramework.Contracts.Messaging;

namespace ApplicationFramework.Services.Messaging
{
    /// <summary>
    /// The image popup shows only its view; it ends when its window is closed.
    /// </summary>
    public class ImagePopupViewModel : MessagingViewModelBase
    {
    }
}
