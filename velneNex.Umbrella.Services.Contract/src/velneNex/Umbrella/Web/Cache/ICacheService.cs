/*
 * Defines a cache keyed by string for objects and streams, each added with a time to live. Reads
 * are asynchronous and return the value with its creation date, and Scavenge runs asynchronously.
 */
#region

using System;
using System.IO;
using System.Reactive;

#endregion

namespace velneNex.Umbrella.Web.Cache
{
  public interface ICacheService
  {
    IAsyncValue< CacheItem< TResult > > GetItem< TResult >( string key )
      where TResult : class;

    IAsyncValue< CacheItem< Stream > > GetStream( string key );

    void AddStream( string key, Stream stream, TimeSpan timeToLive );

    void AddItem< T >( string key, T item, TimeSpan timeToLive )
      where T : class;

    void Clear();

    IAsyncValue< Unit > Scavenge();
  }
}
