using System;
using System.Reactive.Concurrency;
using System.Threading;

namespace velneNex.Umbrella.Concurrency
{
    /// <summary>
    /// Create it on the UI thread: Dispatcher runs work on the dispatcher of the creating thread.
    /// An exception thrown by thread-pool work goes to onError instead of ending the process.
    /// </summary>
    public class GenericSchedulers : ISchedulers
    {
        public GenericSchedulers(Action<Exception> onError)
        {
            ThreadPool = ThreadPoolScheduler.Instance.Catch<Exception>(e =>
            {
                onError(e);
                return true;
            });
            Dispatcher = new DispatcherScheduler(System.Windows.Threading.Dispatcher.CurrentDispatcher);
            Immediate = Scheduler.Immediate;
        }

        public IScheduler ThreadPool { get; private set; }

        public IScheduler Dispatcher { get; private set; }

        public IScheduler Immediate { get; private set; }

        /// <summary>
        /// The loop thread carries schedulerName. Without errorCallback, an exception thrown by an
        /// item is unhandled on the loop thread.
        /// </summary>
        public DisposableScheduler CreateEventLoop(Action<Exception> errorCallback = null, string schedulerName = null)
        {
            var eventLoop = schedulerName == null
                ? new EventLoopScheduler()
                : new EventLoopScheduler(start => new Thread(start) { Name = schedulerName, IsBackground = true });
            var scheduler = errorCallback == null
                ? (IScheduler)eventLoop
                : eventLoop.Catch<Exception>(e =>
                {
                    errorCallback(e);
                    return true;
                });
            return new DisposableScheduler(scheduler, eventLoop);
        }
    }
}
