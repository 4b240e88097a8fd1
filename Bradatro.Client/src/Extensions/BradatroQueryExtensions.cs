using System;
using System.Reactive.Linq;
using Bradatro.Entities;
using velneNex.Umbrella.Web.Query;

namespace Bradatro.Client.Extensions
{
    /// <summary>
    /// Reply handling for the Bradatro service: every reply is an EntityQueryResponse envelope.
    /// </summary>
    public static class BradatroQueryExtensions
    {
        /// <summary>
        /// Caches the reply; the per-request oauth_* values are left out of the cache key.
        /// </summary>
        public static IQuery PBCache(this IQuery query, TimeSpan timeToLive)
        {
            return query.Cache(timeToLive)
                .CacheIgnoreParameter("oauth_nonce")
                .CacheIgnoreParameter("oauth_timestamp")
                .CacheIgnoreParameter("oauth_signature");
        }

        /// <summary>
        /// The content of the reply envelope.
        /// </summary>
        public static IQueryEntity<T> ToResponseEntity<T>(this IQuery query)
            where T : class
        {
            return query.ToEntity<EntityQueryResponse<T>>()
                .Select(response => response.Response)
                .AsQueryEntity(query);
        }

        /// <summary>
        /// The whole reply envelope, status included.
        /// </summary>
        public static IQueryEntity<EntityQueryResponse<T>> ToResponseWithStatusEntity<T>(this IQuery query)
        {
            return query.ToEntity<EntityQueryResponse<T>>();
        }
    }
}
