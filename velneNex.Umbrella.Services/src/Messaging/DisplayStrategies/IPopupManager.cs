namespace velneNex.Umbrella.Services.Messaging.DisplayStrategies
{
    using System.Reactive;

    /// <summary>
    /// Interface for the IPopupManager.
    /// </summary>
    public interface IPopupManager
    {
        /// <summary>
        /// Shows and waits for the popup display strategy to close.
        /// </summary>
        /// <param name="popup">The popup.</param>
        /// <returns>An IAsyncValue to wait for the result of the view.</returns>
        IAsyncValue<Unit> Open(PopupDisplayStrategy popup);

        /// <summary>
        /// Closes the specified popup.
        /// </summary>
        /// <param name="popup">The popup.</param>
        /// <returns>An IAsyncValue to wait for the result of the closing.</returns>
        IAsyncValue<Unit> Close(PopupDisplayStrategy popup);
    }
}
