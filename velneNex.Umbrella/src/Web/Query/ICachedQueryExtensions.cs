/*
 * Fluent wrappers that register an ignored query parameter or a custom key selector on a cached
 * query and return the same instance for chaining; in QueryCache both change the cache key URI.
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
	public static class ICachedQueryExtensions
	{
		public static ICachedQuery CacheIgnoreParameter( this ICachedQuery query, string name )
		{
			query.AddIgnoredParameter( name );
			return query;
		}

		public static ICachedQuery CacheKeySelector( this ICachedQuery query, Func<IQuery, string, string> selector )
		{
			query.AddCustomKeySelector( selector );
			return query;
		}
	}
}
