/*
 * Caches entity values from an IQueryEntity in the service locator's "MemoryCache" cache service,
 * keyed by the query URI string. Each Subscribe reads the policy of the current
 * QueryCacheTransaction, so the transaction must be active while Subscribe runs; without one,
 * CacheAndRefresh applies. The policy methods combine the cached stream from GetItem with
 * FetchOriginalEntity, which subscribes to the source on the thread pool and stores each value it
 * yields for seven days. Cached items are read regardless of their age.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Web.Query;
using CommonServiceLocator;
using System.Threading;
using velneNex.Umbrella.Web.Cache;
using System.IO;
using Umbrella.Services.Contract.Query.Web;
using System.Reactive;
using System.Runtime.CompilerServices;

namespace velneNex.Umbrella.Web.Query.Cache
{
	public class EntityCache<T> : IQueryEntity<T>
		where T : class
	{
		static readonly ILog _log = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

		/// <summary>
		/// Resolving services goes through Query, which reads sourceEntity, so the field must be
		/// assigned first; a null source throws a NullReferenceException here.
		/// </summary>
		public EntityCache( IQueryEntity<T> source )
		{
			sourceEntity = source;
			CacheService = this.ServiceLocator.GetInstance<ICacheService>( "MemoryCache" );
			Schedulers = this.ServiceLocator.GetInstance<ISchedulers>();
		}

		IQueryEntity<T> sourceEntity;

		public IServiceLocator ServiceLocator
		{
			get { return this.Query.ServiceLocator; }
		}

		public IQuery Query { get { return sourceEntity.Query; } }

		public ICacheService CacheService { get; set; }

		public ISchedulers Schedulers { get; private set; }

		public IDisposable Subscribe( IObserver<T> observer )
		{
			// Inherit, a missing transaction and any unlisted value all fall back to
			// CacheAndRefresh.
			return ( QueryCacheTransaction.Current.SelectOrDefault( a => (CachePolicy?)a.Policy ) ?? CachePolicy.CacheAndRefresh ) switch
			{
				CachePolicy.Inherit => CacheAndRefreshPolicy( observer ),
				CachePolicy.NoCache => NoCachePolicy( observer ),
				CachePolicy.CacheOnly => CacheOnly( observer ),
				CachePolicy.CacheAndRefresh => CacheAndRefreshPolicy( observer ),
				CachePolicy.CacheThenRefresh => CacheThenRefreshPolicy( observer ),
				_ => CacheAndRefreshPolicy( observer )
			};
		}

		/// <summary>
		/// Delivers whichever comes first, the cached value or the first source value. Take(1)
		/// disposes the merge, but the source subscription keeps running because
		/// FetchOriginalEntity(true) hands back a disposable that does nothing, so the fresh value
		/// still reaches the cache.
		/// </summary>
		IDisposable CacheAndRefreshPolicy( IObserver<T> observer )
		{
            var cachedStream = CacheService.GetItem<T>( this.Query.Uri.ToString() );

            if ( _log.IsDebugEnabled )
            {
                // Set on the first cached item; if the stream completes without one, a miss is
                // logged instead.
                var gotResponse = false;
                cachedStream = cachedStream.Do( _ =>
                                                {
                                                    _log.DebugFormat( "ENTITY_CACHE_HIT: {0}", this.Query.Uri );
                                                    gotResponse = true;
                                                },
                                                () =>
                                                {
                                                    if ( !gotResponse ) _log.DebugFormat( "ENTITY_CACHE_MISS: {0}", this.Query.Uri );
                                                } )
                    .AsAsyncValue();
            }

            return cachedStream
                        .Select( item => item.Value )
                        .Merge( FetchOriginalEntity( true ) ) //Keep the original response fetching going in the background
                        .Take( 1 )
                        .Subscribe( observer );
		}

        IDisposable CacheThenRefreshPolicy( IObserver<T> observer )
        {
            var cachedStream = CacheService.GetItem<T>( this.Query.Uri.ToString() )
                                           .Select( item => item.Value );

            if ( _log.IsDebugEnabled )
            {
                var gotResponse = false;
                cachedStream = cachedStream.Do( _ =>
                                                {
                                                    _log.DebugFormat( "ENTITY_CACHE_HIT: {0}", this.Query.Uri );
                                                    gotResponse = true;
                                                },
                                                () =>
                                                {
                                                    if ( !gotResponse ) _log.DebugFormat( "ENTITY_CACHE_MISS: {0}", this.Query.Uri );
                                                } )
                    .AsAsyncValue();
            }

            // Unlike CacheAndRefresh there is no Take(1) here, and the fetch passed in does not
            // keep running, so it is disposed with the subscription.
            return cachedStream.WhenEmpty( FetchOriginalEntity( false ) ).Subscribe( observer );
        }

	    IDisposable NoCachePolicy( IObserver<T> observer )
		{
			var fetcher = FetchOriginalEntity( false );
			
            // Bypassing only skips the cache read; FetchOriginalEntity still writes each fetched
            // value to the cache.
            if ( _log.IsDebugEnabled ) fetcher = fetcher.Do( _ => _log.DebugFormat( "ENTITY_CACHE_BYPASS: " + Query.Uri ) );
			
			return fetcher.Subscribe(observer);
		}

		IDisposable CacheOnly( IObserver<T> observer )
		{
            var cachedStream = this.CacheService.GetItem<T>( this.Query.Uri.ToString() )
                                    .Select( a => a.Value );

            if ( _log.IsDebugEnabled )
            {
                var gotResponse = false;
                cachedStream = cachedStream.Do( _ =>
                                                {
                                                    _log.DebugFormat( "ENTITY_CACHEONLY_HIT: {0}", this.Query.Uri );
                                                    gotResponse = true;
                                                },
                                                () =>
                                                    {
                                                        if ( !gotResponse ) _log.DebugFormat( "ENTITY_CACHEONLY_MISS: {0}", this.Query.Uri );
                                                    } )
                    .AsAsyncValue();
            }

            // Never contacts the source, so nothing is added to the cache on this path.
            return cachedStream.Subscribe( observer );
		}

		IObservable<T> FetchOriginalEntity( bool keepRunning )
		{
			return Observable.Create<T>( observer =>
			{
				var d = ( (IObservable<T>)sourceEntity )
					.ObserveOn( Schedulers.ThreadPool )
					.Do( a =>
					{
						if( _log.IsDebugEnabled ) _log.DebugFormat( "ENTITY_CACHE_ADD: {0}", this.Query.Uri );
						// Stored under the query URI string, the same key the policy methods read
						// with GetItem.
						CacheService.AddItem( this.Query.Uri.ToString(), a, TimeSpan.FromDays( 7 ) );
					} )
					.Subscribe( observer );
				// With keepRunning the caller gets a disposable that does nothing, leaving d
				// undisposed so the source can finish and cache its values after the subscriber
				// has gone.
				if( keepRunning )
					return Actions.Null.ToDisposable();
				return d;
			} );
		}
	}
}
