using System.Collections.ObjectModel;

namespace velneNex.Umbrella.Client.Commands
{
    /// <summary>
    /// The asynchronous commands of all command providers sharing it; each provider adds the
    /// commands it creates and removes them when disposed.
    /// </summary>
    public class AsyncCommandCollection : Collection<IAsyncCommand>
    {
    }
}
