using System;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Concurrency
{
    public interface ISchedulers
    {
        IScheduler ThreadPool { get; }

        /// <summary>
        /// Runs work on the UI thread.
        /// </summary>
        IScheduler Dispatcher { get; }

        IScheduler Immediate { get; }

        /// <summary>
        /// A new scheduler with one dedicated thread that runs its items one at a time, in order;
        /// disposing it ends the thread. An exception thrown by an item goes to errorCallback when
        /// one is given.
        /// </summary>
        DisposableScheduler CreateEventLoop(Action<Exception> errorCallback = null, string schedulerName = null);
    }
}
