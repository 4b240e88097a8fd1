/*
 * Subscribes to an async value inside a QueryCacheTransaction with the given policy, so caching
 * layers that read the transaction before Subscribe returns apply that policy.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;

namespace velneNex.Umbrella.Web.Query.Cache
{
	public static class AsyncValueExtensions
	{
		public static IAsyncValue<T> Cache<T>( this IAsyncValue<T> source, CachePolicy policy )
		{
			return Observable.Create<T>( observer =>
			{
				using( new QueryCacheTransaction( policy ) )
				{
					return source.Subscribe( observer );
				}
			} ).AsAsyncValue();
		}
	}
}
