/*
 * Pairs a background transfer item with a stream of its status updates. The observable class
 * passes each subscription straight to the source stream, adding no buffering or scheduling of its
 * own. The generic subject subclass narrows Item to the concrete item type.
 */
using System;
using ApplicationFramework.Contracts.BackgroundTransfer;
using velneNex.Umbrella.Concurrency;

namespace ApplicationFramework.Services.BackgroundTransfer
{
    internal class BackgroundTransferItemStatusObservable : IBackgroundTransferItemStatusObservable
    {
        private readonly IObservable<BackgroundTransferStatus> _source;

        public BackgroundTransferItemStatusObservable(IBackgroundTransferItem item, IObservable<BackgroundTransferStatus> source)
        {
            _source = source;
            Item = item;
        }

        public IBackgroundTransferItem Item
        {
            get; 
            // Only the constructor sets this, so the item stays fixed for the object's lifetime.
            private set;
        }

        public IDisposable Subscribe(IObserver<BackgroundTransferStatus> observer)
        {
            return _source.Subscribe(observer);
        }
    }

    internal class BackgroundTransferItemStatusSubject<T> : BackgroundTransferItemStatusSubject
        where T : IBackgroundTransferItem
    {
        internal BackgroundTransferItemStatusSubject(T item, ISchedulers schedulers) : base(item, schedulers)
        {
        }

        public new T Item
        {
            // The constructor hands the base a T, so this cast holds as long as the base returns
            // that same item.
            get { return (T)base.Item; }
        }
    }
}
