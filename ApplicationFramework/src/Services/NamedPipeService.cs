/*
 * Hosts a named pipe as an observable of text lines, with the listening loop running on the thread
 * pool. Each subscription runs its own loop with its own server stream. The pipe allows one server
 * instance, so while one subscription holds a name, another subscription to that name cannot
 * create its pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reactive.Linq;
using ApplicationFramework.Contracts;
using velneNex.Umbrella.Concurrency;

namespace ApplicationFramework.Services
{
    public class NamedPipeService : INamedPipeService
    {
        private readonly ISchedulers _schedulers;

        public NamedPipeService(ISchedulers schedulers)
        {
            _schedulers = schedulers;
        }

        /// <summary>
        /// One client at a time: every line it writes is emitted, and once it disconnects the pipe
        /// waits for the next client. Ending the subscription closes the pipe.
        /// </summary>
        public IObservable<string> HostNamedPipe(string pipeName)
        {
            return Observable.Create<string>(async (observer, cancellation) =>
                {
                    while (!cancellation.IsCancellationRequested)
                    {
                        // A new server stream is built for each client. Registering Dispose on the
                        // token makes a pending wait or read end as soon as the subscription is
                        // disposed.
                        using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                        using (cancellation.Register(pipe.Dispose))
                        {
                            try
                            {
                                // Waits until a client connects; cancellation ends the wait with
                                // an exception, which the filter below absorbs.
                                await pipe.WaitForConnectionAsync(cancellation).ConfigureAwait(false);

                                using (var reader = new StreamReader(pipe))
                                {
                                    string line;
                                    // ReadLineAsync returns null when the client closes its end,
                                    // which ends this client and loops back to a fresh pipe. An
                                    // exception while cancellation is not requested is not caught
                                    // here, so it reaches the observer as an error.
                                    while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                                    {
                                        observer.OnNext(line);
                                    }
                                }
                            }
                            catch (Exception) when (cancellation.IsCancellationRequested)
                            {
                                // The pipe was closed because the subscription ended.
                            }
                        }
                    }
                })
                .SubscribeOn(_schedulers.ThreadPool);
        }
    }
}
