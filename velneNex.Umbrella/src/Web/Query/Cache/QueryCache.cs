/*
 * Caches raw query responses as streams, keyed by a URI derived from the source query with ignored
 * parameters removed and custom key selectors applied. Subscribe picks a policy from the current
 * QueryCacheTransaction, defaulting to CacheAndRefresh. Cached streams are accepted only while
 * younger than the transaction's or the constructor's time to live, and each fetched response
 * passes through ProcessResponse, which copies its stream into the cache for seven days and hands
 * the subscriber a readable stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using CommonServiceLocator;
using System.Threading;
using velneNex.Umbrella.Web.Cache;
using System.IO;
using Umbrella.Services.Contract.Query.Web;
using System.Reactive;

namespace velneNex.Umbrella.Web.Query.Cache
{
	class QueryCache : ICachedQuery
	{
		static readonly ILog _log = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

		private Uri _uri;
		private List<string> _ignoredQueryParameters = new List<string>();
		private List<Func<IQuery, string, string>> _customKeySelectors = new List<Func<IQuery, string, string>>();

		public QueryCache( IQuery query, TimeSpan timeToLive )
		{
			SourceQuery = query;
			TimeToLive = timeToLive;
			Schedulers = this.ServiceLocator.GetInstance<ISchedulers>();
			CacheService = this.ServiceLocator.GetInstance<ICacheService>();
		}

		public IQuery SourceQuery { get; private set; }

		public TimeSpan TimeToLive { get; private set; }

		public ICacheService CacheService { get; private set; }

		public ISchedulers Schedulers { get; private set; }

		public void AddIgnoredParameter( string parameterName )
		{
			_ignoredQueryParameters.Add( parameterName );
		}

		public void AddCustomKeySelector( Func<IQuery, string, string> selector )
		{
			_customKeySelectors.Add( selector );
		}

		public Uri Uri
		{
			get
			{
				return Lazy.Get( ref _uri, () =>
				{
					var uri = SourceQuery.Uri.OriginalString;
					if( _ignoredQueryParameters.Any() )
					{
						var q = SourceQuery.Uri.Query.Split( new char[] { '?', '&' }, StringSplitOptions.RemoveEmptyEntries );
						// Kept entries hold the whole name=value pair as written, and the pair is
						// kept only when its name is not ignored; a parameter written without '='
						// keeps an empty string.
						var parameters = q.Select( p => { var t = p.Split( new char[] { '=' } ); return new { Param = Uri.UnescapeDataString( t[0] ), Value = t.Length > 1 ? p : string.Empty }; } )
								.Where( k => !_ignoredQueryParameters.Contains( k.Param ) )
								.Select( k => k.Value )
								.ToArray();

						var main = SourceQuery.Uri.AbsoluteUri.Split(new char[] { '?' }).FirstOrDefault();
						uri = main + "?" + string.Join( "&", parameters );
					}

					if( _customKeySelectors.Any() )
						uri = _customKeySelectors.Aggregate( uri, ( seed, selector ) => selector( SourceQuery, seed ) );

					return new Uri( uri );
				} );
			}
		}

		public IDisposable Subscribe( IObserver<QueryResponse> observer )
		{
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

		IDisposable NoCachePolicy( IObserver<QueryResponse> observer )
		{
			var fetcher = FetchOriginalResponse( false );

			// Bypassing only skips the cache read; ProcessResponse still stores the fetched
			// stream.
			if( _log.IsDebugEnabled ) fetcher = fetcher.Do( _ => _log.DebugFormat( "CACHE_BYPASS: " + Uri ) );

			return fetcher.Subscribe(observer);
		}

		IDisposable CacheThenRefreshPolicy( IObserver<QueryResponse> observer )
		{
			return 
				FetchCacheResponse( "CACHE_THEN_REFRESH" ).WhenEmpty( FetchOriginalResponse( false ) )
				.Take( 1 )
				.Subscribe( observer );
		}

		IDisposable CacheOnly( IObserver<QueryResponse> observer )
		{
			 return FetchCacheResponse( "CACHE_ONLY" ).Subscribe( observer );
		}

		IDisposable CacheAndRefreshPolicy( IObserver<QueryResponse> observer )
		{
			// The first of a fresh cached response and the first live response wins; Take(1) does
			// not cancel the live fetch, so its ProcessResponse still refreshes the cache.
			IObservable<QueryResponse> fetcher = Observable
				.Merge( FetchCacheResponse( "CACHE_AND_REFRESH" ), FetchOriginalResponse( true ) )
				.Take( 1 );

			if( _log.IsDebugEnabled )
			{
				// Finally also runs on early disposal, so the completed message is logged whenever
				// no response was delivered.
				var gotResponse = false;
				fetcher = fetcher
					.Do( _ => gotResponse = true )
					.Finally( () => { if( !gotResponse ) _log.DebugFormat( "CACHE_AND_REFRESH_COMPLETED: {0}", Uri ); } );
			}

			return fetcher.Subscribe(observer);
		}

		IObservable<QueryResponse> FetchCacheResponse( string debugText )
		{
			// Read when this method is called, so the transaction must be active while Subscribe
			// runs. Example: a ttl of 5 minutes accepts an entry created 3 minutes ago and drops
			// one created 6 minutes ago.
			var ttl = QueryCacheTransaction.Current.SelectOrDefault( a => a.TimeToLive ) ?? TimeToLive;

			var fetcher = CacheService.GetStream( Uri.ToString() )
					.Where( item => Schedulers.ThreadPool.Now.UtcDateTime - item.CreationDate < ttl)
					.Select( item => new QueryResponse( null, item.Value ) );

			if( _log.IsDebugEnabled )
			{
				var gotResponse = false;
				fetcher = fetcher.Do( _ => { _log.DebugFormat( "{0}_HIT: {1}", debugText, Uri ); gotResponse = true; }, 
				                      () => { if( !gotResponse ) _log.DebugFormat( "{0}_MISS: {1}", debugText, Uri ); } ); 
			}

			return fetcher;
		}

		IObservable<QueryResponse> FetchOriginalResponse( bool keepRunning )
		{
			return Observable.Create<QueryResponse>( observer =>
			{
				var d = ( (IObservable<QueryResponse>)SourceQuery )
					.ObserveOn( Schedulers.ThreadPool )
					.Select( ProcessResponse )
					.Subscribe( observer );
				if( keepRunning )
					return Actions.Null.ToDisposable();
				return d;
			} );
		}

		QueryResponse ProcessResponse( QueryResponse response )
		{
			// Seekable case: copy the stream, rewind the original for the subscriber, and write
			// the copy to the cache 50 ms later on the thread pool, disposing it afterwards.
			if( response.Stream.CanSeek )
			{
				// CopyTo reads from the current position, so the copy covers the stream from there
				// to its end.
				var cacheStream = new MemoryStream( (int)response.Stream.Length );
				response.Stream.CopyTo( cacheStream );
				cacheStream.Position = 0;

				Schedulers.ThreadPool.Schedule( TimeSpan.FromMilliseconds( 50 ),
					( scheduler, state ) =>
					{
						using( cacheStream )
						{
							if( _log.IsDebugEnabled ) _log.DebugFormat( "CACHE_ADD: {0}", Uri );
							CacheService.AddStream( Uri.ToString(), cacheStream, TimeSpan.FromDays( 7 ) );
						}

						return null;
					} );

				response.Stream.Position = 0;
				return response;
			}

			//create a new response with a seekable stream, and pipe the original stream into the new stream for processing and storing into the cache
			var copyStream = new MemoryStream();
			// The original stream is consumed here, so subscribers must read the returned copy; it
			// is rewound again after AddStream because storing may move its position.
			response.Stream.CopyTo( copyStream );
			copyStream.Position = 0;

			if( _log.IsDebugEnabled ) _log.DebugFormat( "CACHE_ADD: {0}", Uri );
			CacheService.AddStream( Uri.ToString(), copyStream, TimeSpan.FromDays( 7 ) );
			copyStream.Position = 0;
			return new QueryResponse( response.Headers, copyStream );
		}

		public IServiceLocator ServiceLocator
		{
			get { return this.SourceQuery.ServiceLocator; }
		}
	}
}
