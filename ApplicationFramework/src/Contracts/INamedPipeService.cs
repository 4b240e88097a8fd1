using System;

namespace ApplicationFramework.Contracts
{
    /// <summary>
    /// Receives the messages other processes write to a named pipe.
    /// </summary>
    public interface INamedPipeService
    {
        /// <summary>
        /// Hosts the pipe while subscribed; each line a client writes is one message.
        /// </summary>
        IObservable<string> HostNamedPipe(string pipeName);
    }
}
