/*
 * Wraps a query builder in an executable query, using one shared WebRequestCreate instance unless
 * a request provider is passed in.
 */
using System.Net;

namespace velneNex.Umbrella.Web.Query
{
    public static class QueryExecutionExtensions
    {
        private static readonly IWebRequestCreate DefaultWebRequestProvider = new WebRequestCreate();

        public static IQuery ToQuery(this IQueryBuilder query)
        {
            return new QueryExecution(query, DefaultWebRequestProvider);
        }

        public static IQuery ToQuery(this IQueryBuilder query, IWebRequestCreate webRequestProvider)
        {
            return new QueryExecution(query, webRequestProvider);
        }
    }
}
