/*
 * Holds a stack of cache transactions in a ThreadLocalSource; creating one pushes it and makes its
 * policy and optional time to live Current until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using velneNex.Umbrella.Patterns.Sources;

namespace velneNex.Umbrella.Web.Query.Cache
{
	public class QueryCacheTransaction : IDisposable
	{
		static ThreadLocalSource<Stack<QueryCacheTransaction>> _current = new ThreadLocalSource<Stack<QueryCacheTransaction>>();

		public QueryCacheTransaction( CachePolicy policy, TimeSpan? timeToLive = null )
		{
			CheckStack();

			_current.Value.Push( this );
			Policy = policy;
			TimeToLive = timeToLive;
		}

		public static QueryCacheTransaction Current
		{
			get
			{
				CheckStack();

				return _current.Value.Any() ? _current.Value.Peek() : null;
			}
		}

		static void CheckStack()
		{
			if( _current.Value == null )
				_current.Value = new Stack<QueryCacheTransaction>();
		}

		public CachePolicy Policy { get; private set; }

		public TimeSpan? TimeToLive { get; private set; }

		public void Dispose()
		{
			// Pops whatever is on top, not necessarily this instance, so nested transactions must
			// be disposed innermost first.
			_current.Value.Pop();
		}
	}
}
