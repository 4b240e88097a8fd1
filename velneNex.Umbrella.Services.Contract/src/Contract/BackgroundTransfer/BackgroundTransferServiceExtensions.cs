/*
 * Wraps the predicate-based queue queries of IBackgroundTransferService in simpler overloads by
 * building expression trees by hand. GetQueue passes a predicate that matches every item.
 * IsInQueue and AreInQueue build predicates that compare Id values.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Concurrency;

#endregion

namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
  public static class BackgroundTransferServiceExtensions
  {
    public static IAsyncValue<IEnumerable<IBackgroundTransferItemStatusObservable>> GetQueue(
      this IBackgroundTransferService service, string scope,
      int page, int perPage, IScheduler scheduler)
    {
      // Builds the expression _ => true, so every item in the scope is paged.
      var _ = Expression.Parameter(typeof( IBackgroundTransferItem ), "_");
      return service
        .GetQueue(scope,
                  Expression.Lambda<Func<IBackgroundTransferItem, bool>>(Expression.Constant(true), _),
                  page, perPage, scheduler);
    }

    public static IAsyncValue<bool> IsInQueue(this IBackgroundTransferService service, string scope,
                                              IBackgroundTransferItem item, IScheduler scheduler)
    {
      // The Id is read once here and stored as a constant, so later changes to the item do not
      // affect the predicate.
      var id = item.Id;
      var i = Expression.Parameter(typeof (IBackgroundTransferItem), "i");

      return service.IsInQueue(scope,
                               Expression.Lambda<Func<IBackgroundTransferItem, bool>>(
                                 Expression.Equal(
                                   Expression.Property(i, typeof (IBackgroundTransferItem).GetMethod("get_Id")),
                                   Expression.Constant(id))
                                 , i)
                               , scheduler);
    }

    public static IAsyncValue<IEnumerable<KeyValuePair<T, bool>>> AreInQueue<T>(
      this IBackgroundTransferService service, string scope, IEnumerable<T> items, IScheduler scheduler)
      where T : IBackgroundTransferItem
    {
      // Each item gets its own Id-equality predicate, built by CreateForItem.
      return service.AreInQueue(scope, items, e => CreateForItem(e), scheduler);
    }

    private static Expression<Func<IBackgroundTransferItem, bool>> CreateForItem<T>(T item)
      where T : IBackgroundTransferItem
    {
      var i = Expression.Parameter(typeof (IBackgroundTransferItem), "i");

      return Expression.Lambda<Func<IBackgroundTransferItem, bool>>(
        Expression.Equal(
          Expression.Property(Expression.Convert(Expression.Constant(item), typeof (IBackgroundTransferItem)),
                              ( typeof (IBackgroundTransferItem) ).GetMethod("get_Id")),
          Expression.Property(i, typeof (IBackgroundTransferItem).GetMethod("get_Id")))
        , i);
    }
  }
}
