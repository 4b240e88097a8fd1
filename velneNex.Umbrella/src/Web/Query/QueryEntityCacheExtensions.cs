/*
 * Wraps an entity query in an EntityCache, whose behaviour follows the current
 * QueryCacheTransaction's policy.
 */
using System.Reactive.Linq;
using velneNex.Umbrella.Web.Cache;
using System.Diagnostics.CodeAnalysis;

namespace velneNex.Umbrella.Web.Query
{
	public static class QueryEntityCacheExtensions
	{
		public static IQueryEntity<T> Cache<T>( this IQueryEntity<T> source ) 
			where T : class
		{
			return new global::velneNex.Umbrella.Web.Query.Cache.EntityCache<T>( source );
		}
	}
}
