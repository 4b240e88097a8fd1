/*
 * Pairs a cached value with its creation date and supplies NullCache, a cache service that stores
 * nothing. Its reads complete empty, with no item, its adds and Clear discard everything, and
 * Scavenge completes at once on the current thread.
 */
#region

using System;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

#endregion

namespace velneNex.Umbrella.Web.Cache
{
  public class CacheItem<T>
  {
    public CacheItem()
    {
    }

    public CacheItem(DateTimeOffset creationDate, T value)
    {
      CreationDate = creationDate;
      Value = value;
    }

    public DateTimeOffset CreationDate { get; set; }

    public T Value { get; set; }
  }

  public class NullCache : ICacheService
  {
    public IAsyncValue< CacheItem< TResult > > GetItem< TResult >( string key )
      where TResult : class
    {
      // An empty sequence signals a cache miss, so callers follow their miss path.
      return Observable
        .Empty< CacheItem< TResult > >()
        .AsAsyncValue();
    }

    public IAsyncValue< CacheItem< Stream > > GetStream( string key )
    {
      return Observable
        .Empty< CacheItem< Stream > >()
        .AsAsyncValue();
    }

    public void AddStream( string key, Stream stream, TimeSpan timeToLive )
    {
    }

    public void AddItem< T >( string key, T item, TimeSpan timeToLive )
      where T : class
    {
    }


    public void Clear()
    {
    }

    public IAsyncValue< Unit > Scavenge()
    {
      // Scavenge completes at once because there is nothing to remove.
      return AsyncValue.Empty< Unit >( Scheduler.CurrentThread );
    }
  }
}
