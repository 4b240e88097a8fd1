/*
 * A status stream that also exposes the transfer item it reports on.
 */
using System;

namespace ApplicationFramework.Contracts.BackgroundTransfer
{
    public interface IBackgroundTransferItemStatusObservable : IObservable<BackgroundTransferStatus>
    {
        IBackgroundTransferItem Item { get; }
    }
}
