/*
 * Pairs one transfer item with a replay subject that holds one value. The service pushes statuses
 * in through the observer methods. Subscribers receive the latest status and then every later one.
 * After OnCompleted or OnError, a new subscriber gets the last status followed by the end.
 */
using System;
using System.Reactive.Subjects;
using ApplicationFramework.Contracts.BackgroundTransfer;
using velneNex.Umbrella.Concurrency;

namespace ApplicationFramework.Services.BackgroundTransfer
{
    /// <summary>
    /// Status stream of one item that the service feeds. The latest status, or the end of the
    /// transfer, is replayed to late subscribers.
    /// </summary>
    internal class BackgroundTransferItemStatusSubject : IBackgroundTransferItemStatusObservable, IObserver<BackgroundTransferStatus>, IDisposable
    {
        private readonly ReplaySubject<BackgroundTransferStatus> _subject;

        internal BackgroundTransferItemStatusSubject(IBackgroundTransferItem item, ISchedulers schedulers)
        {
            Item = item;
            // Passing the thread pool scheduler makes the subject deliver notifications on it, so
            // observers do not run on the thread that pushed the status.
            _subject = new ReplaySubject<BackgroundTransferStatus>(1, schedulers.ThreadPool);
        }

        public IBackgroundTransferItem Item
        {
            get;
            private set;
        }

        public IDisposable Subscribe(IObserver<BackgroundTransferStatus> observer)
        {
            return _subject.Subscribe(observer);
        }

        public void OnNext(BackgroundTransferStatus value)
        {
            _subject.OnNext(value);
        }

        public void OnError(Exception error)
        {
            _subject.OnError(error);
        }

        public void OnCompleted()
        {
            _subject.OnCompleted();
        }

        /// <summary>
        /// After disposal the subject rejects further OnNext and Subscribe calls with
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            _subject.Dispose();
        }
    }
}
