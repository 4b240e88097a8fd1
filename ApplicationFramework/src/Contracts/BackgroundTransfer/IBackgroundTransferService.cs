/*
 * Declares a background transfer queue grouped by scope. Callers create items for a URI, page
 * through or observe a scope's queue, and test membership with expression predicates. They drive
 * the service through Start, Pause and Resume while watching its ServiceState stream and Stats
 * counters. The asynchronous members take an IScheduler and return IAsyncValue results.
 */
using System;
using System.Linq.Expressions;
using velneNex.Umbrella;
using System.Reactive;
using velneNex.Umbrella.Concurrency;
using ApplicationFramework.Contracts.Messaging;
using ApplicationFramework.Storage;
using System.Reactive.Concurrency;
using System.Collections.Generic;

namespace ApplicationFramework.Contracts.BackgroundTransfer
{
    public enum ServiceState
    {
        Stopped,

        Working,

        Paused,

        /// <summary>
        /// No state was ever stored.
        /// </summary>
        Unknown,

        /// <summary>
        /// Active and Running are aliases with the same underlying value as Working, so all three
        /// compare equal.
        /// </summary>
        Active = Working,

        Running = Working
    }
    
    public interface IBackgroundTransferService
    {
        IBackgroundTransferItem Create(string scope, string uri);

        IAsyncValue<IEnumerable<IBackgroundTransferItemStatusObservable>> GetQueue(string scope, int page, int perPage, IScheduler scheduler);

        IAsyncValue<bool> IsInQueue(Expression<Func<IBackgroundTransferItem, bool>> equalityComparer, IScheduler scheduler);

        /// <summary>
        /// The factory turns each item into a predicate over queued items.
        /// </summary>
        IAsyncValue<IEnumerable<T>> AreInQueue<T>(IEnumerable<T> items, Func<T, Expression<Func<IBackgroundTransferItem, bool>>> equalityComparerFactory, IScheduler scheduler);

        IObservable<IBackgroundTransferItemStatusObservable> ObserveScope(string scope);

        IAsyncValue<Unit> Start(IScheduler scheduler);

        IBackgroundTransferStats Stats { get; }

        IAsyncValue<int> CanEnqueue(IScheduler scheduler, int count = 1);

        IAsyncValue<Unit> Pause(IScheduler scheduler);

        IAsyncValue<Unit> Resume(IScheduler scheduler);

        IObservable<ServiceState> State { get; }
    }
}
