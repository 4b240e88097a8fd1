using System.IO;
using System.Reactive.Concurrency;
using velneNex.Umbrella;

namespace ApplicationFramework.Utils.SteamProviders
{
    /// <summary>
    /// Supplies the content and its type for one side of a transfer.
    /// </summary>
    public interface IStreamProvider
    {
        string ContentType { get; }

        /// <summary>
        /// Return a Stream that can be used to transfer the desired content.
        /// </summary>
        /// <returns>An IAsyncValue will hold the stream.</returns>
        IAsyncValue<Stream> GetStream(StreamMode mode, IScheduler scheduler);
    }
}
