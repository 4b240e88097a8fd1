/*
 * Wraps a transfer's status stream so each subscription adjusts the shared counters. The queue
 * count rises on subscribe. Then exactly one of error, completion or unsubscribe brings it back
 * down, guarded by a per-subscription flag that is swapped atomically. Counter updates are made
 * while holding the lock on the stats instance, so a decrement and its matching increment are not
 * interleaved with another subscription's changes.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using ApplicationFramework.Contracts.BackgroundTransfer;

namespace ApplicationFramework.Services.BackgroundTransfer
{
    public static class BackgroundTransferStatsExtensions
    {
        /// <summary>
        /// Counts a transfer in the queue while it is subscribed. When it ends it moves to completed,
        /// canceled (CancelException) or error; when it is unsubscribed before its end it only
        /// leaves the queue.
        /// </summary>
        public static IObservable<BackgroundTransferStatus> UpdateStats(this IObservable<BackgroundTransferStatus> source, BackgroundTransferStats stats)
        {
            // Counting happens per subscription, so subscribing to the result twice counts the
            // transfer twice in the queue.
            return Observable.Create<BackgroundTransferStatus>(observer =>
            {
                // 1 while this subscription is still counted in the queue; the first exit swaps it
                // to 0.
                var inQueue = 1;
                lock (stats)
                    stats.InQueueCount += 1;

                var subscription = source.Subscribe(
                    observer.OnNext,
                    error =>
                    {
                        // Only the first exit adjusts counters. For example, an error followed by
                        // unsubscribe moves the transfer to ErrorCount once, and the later dispose
                        // sees 0 and changes nothing.
                        if (Interlocked.Exchange(ref inQueue, 0) == 1)
                            lock (stats)
                            {
                                stats.InQueueCount -= 1;
                                if (error is CancelException)
                                    stats.CanceledCount += 1;
                                else
                                    stats.ErrorCount += 1;
                            }
                        // Forwarded after the lock is released, so the observer sees the updated
                        // counters and its code never runs under the stats lock.
                        observer.OnError(error);
                    },
                    () =>
                    {
                        if (Interlocked.Exchange(ref inQueue, 0) == 1)
                            lock (stats)
                            {
                                stats.InQueueCount -= 1;
                                stats.CompletedCount += 1;
                            }
                        observer.OnCompleted();
                    });

                return Disposable.Create(() =>
                {
                    // Unsubscribing from the source comes first; the queue count drops afterwards
                    // only if no end was seen.
                    subscription.Dispose();
                    if (Interlocked.Exchange(ref inQueue, 0) == 1)
                        lock (stats)
                            stats.InQueueCount -= 1;
                });
            });
        }
    }
}
