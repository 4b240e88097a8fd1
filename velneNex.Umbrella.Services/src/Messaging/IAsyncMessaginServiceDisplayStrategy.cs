namespace velneNex.Umbrella.Services.Messaging
{
    using System.Reactive;

    /// <summary>
    /// Represents an object that handles the strategy for displaying the <see cref="IAsyncMessageService" />.
    /// </summary>
    public interface IAsyncMessaginServiceDisplayStrategy
    {
        /// <summary>
        /// Shows and waits for exit.
        /// </summary>
        /// <returns>An IAsyncValue to wait for the result of the view.</returns>
        IAsyncValue<Unit> ShowAndWaitForExit();
    }
}
