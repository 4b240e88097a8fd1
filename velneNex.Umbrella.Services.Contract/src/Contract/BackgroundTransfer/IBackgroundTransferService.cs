/*
 * Defines the service that creates transfer items, runs the queue and answers queue queries within
 * a named scope. Queries take expression predicates so an implementation can inspect or translate
 * them, and they complete asynchronously on the scheduler given. The stats interface raises
 * property-change notifications as its counts change.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;

#endregion

namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
  public interface IBackgroundTransferService
  {
    IBackgroundTransferItem Create( string scope, string uri );

    IAsyncValue< IEnumerable< IBackgroundTransferItemStatusObservable > > GetQueue(
      string scope,
      Expression< Func< IBackgroundTransferItem, bool > > equalityComparer,
      int page, int perPage, IScheduler scheduler );

    IAsyncValue< bool > IsInQueue( string scope, Expression< Func< IBackgroundTransferItem, bool > > equalityComparer,
                                   IScheduler scheduler );

    /// <summary>
    /// The factory builds one predicate per item, and each result pairs the item with whether that
    /// predicate found a match.
    /// </summary>
    IAsyncValue< IEnumerable< KeyValuePair< T, bool > > > AreInQueue< T >( string scope, IEnumerable< T > items, Func< T, Expression< Func< IBackgroundTransferItem, bool > > > equalityComparerFactory,
                                                                          IScheduler scheduler );

    IObservable< IBackgroundTransferItemStatusObservable > ObserveScope( string scope );

    IAsyncValue< Unit > Start( IScheduler scheduler );

    IBackgroundTransferStats GetStats( string scope );

    /// <summary>
    /// Takes how many items are about to be added; the count defaults to 1.
    /// </summary>
    IAsyncValue< int > CanEnqueue( IScheduler scheduler, int count = 1 );
  }


  public interface IBackgroundTransferStats : INotifyPropertyChanged
  {
    int InQueueCount { get; }
    int ErrorCount { get; }
    int CompletedCount { get; }
    int CanceledCount { get; }
  }
}
