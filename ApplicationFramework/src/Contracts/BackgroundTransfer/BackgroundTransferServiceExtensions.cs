/*
 * Extension helpers for background transfers: one exposes the service's queued-item count as an
 * observable, and the other copies request settings from one transfer item onto another.
 */
namespace ApplicationFramework.Contracts.BackgroundTransfer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using velneNex.Umbrella.Extensions;
    using System.Reactive.Linq;

    public static class BackgroundTransferServiceExtensions
    {
        public static IObservable<int> GetInQueueCount(this IBackgroundTransferService service)
        {
            var stats = service.Stats;

            // The property-change payload is discarded, and each emission re-reads InQueueCount
            // from the same stats object.
            return stats.ObservePropertyWithInitialValue("InQueueCount").Select(_ => stats.InQueueCount);
        }
        public static IBackgroundTransferItem CopyTo(this IBackgroundTransferItem source, IBackgroundTransferItem destination)
        {
            destination.Method = source.Method;
            // ExtraData is appended to and Headers merged into what the destination already holds,
            // while the other properties are overwritten. The destination is returned so the call
            // can be chained.
            destination.ExtraData.AddRange(source.ExtraData);
            destination.TransferPreference = source.TransferPreference;
            destination.Headers.Merge(source.Headers);
            destination.DownloadContent = source.DownloadContent;
            destination.UploadContent = source.UploadContent;
            return destination;
        }
    }
}
