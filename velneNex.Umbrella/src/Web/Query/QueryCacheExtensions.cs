/*
 * Wraps a query in a QueryCache whose time to live is the maximum age of cached responses, unless
 * a current QueryCacheTransaction supplies its own.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Concurrency;
using System.Reactive.Threading.Tasks;
using CommonServiceLocator;
using Umbrella.Services.Contract.Query.Web;
using System.Reactive.Subjects;
using System.Net.Cache;
using System.Diagnostics.CodeAnalysis;
using velneNex.Umbrella.Web.Cache;

namespace velneNex.Umbrella.Web.Query
{
	public static class QueryCacheExtensions
	{
		public static ICachedQuery Cache( this IQuery query, TimeSpan timeToLive )
		{
			return new global::velneNex.Umbrella.Web.Query.Cache.QueryCache( query, timeToLive );
		}
	}
}
