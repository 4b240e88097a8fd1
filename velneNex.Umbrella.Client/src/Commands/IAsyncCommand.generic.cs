namespace velneNex.Umbrella.Client.Commands
{
    /// <summary>
    /// An asynchronous command whose call gives a T to its subscribers.
    /// </summary>
    public interface IAsyncCommand<T> : IAsyncCommand
    {
    }
}
