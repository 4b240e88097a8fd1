/*
 * Stream provider backed by one in-memory buffer that is reused for every request. Each GetStream
 * call rewinds the stream and returns that same instance, and the stream mode is not consulted.
 * Close does nothing and Dispose only rewinds, so consumers cannot end the buffer. Only the
 * finaliser really releases it.
 */
namespace ApplicationFramework.Utils.SteamProviders
{
    using System.IO;
    using velneNex.Umbrella;
    using System.Reactive.Concurrency;

    public class MemoryStreamProvider : IStreamProvider
    {
        private readonly MemoryStream _stream = new AutoResetMemoryStream();

        public IAsyncValue<Stream> GetStream(StreamMode mode, IScheduler scheduler)
        {
            return AsyncValue.DeferredStart(() =>
                 {
                     // Each caller receives the same stream at position zero, so data written
                     // earlier is read back from its start.
                     _stream.Position = 0;
                     return (Stream)_stream;
                 }, scheduler);
        }

        public string ContentType
        {
            get { return "application/octet-stream"; }
        }

        private class AutoResetMemoryStream : MemoryStream
        {
            public override void Close()
            { }

            protected override void Dispose(bool disposing)
            {
                // The base disposal is skipped, so the buffer remains usable for the next request.
                base.Position = 0;
            }

            ~AutoResetMemoryStream()
            {
                base.Close();
                base.Dispose(true);
            }
        }
    }
}
