/*
 * Chainable setters for a query builder, each returning the builder typed as T. Parameters,
 * payload parameters and headers are written through the indexer, so setting the same name twice
 * keeps the last value. The overloads that take a condition evaluate it once, at call time, and
 * leave the builder untouched when it returns false.
 */
using System;
using System.Collections.Generic;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Web.Query
{
    public static class QueryBuilderExtensions
    {
        public static T Param<T>(this T query, string name, string value)
            where T : IQueryBuilder
        {
            // A null value is stored here, but UriFactory drops null-valued pairs when it encodes
            // them.
            query.Parameters[name] = value;
            return query;
        }

        public static T Param<T>(this T query, string name, string value, Func<bool> condition)
            where T : IQueryBuilder
        {
            if (!condition())
                return query;
            return Param(query, name, value);
        }

        public static T PayloadParam<T>(this T query, string name, string value)
            where T : IQueryBuilder
        {
            query.PayloadParameters[name] = value;
            return query;
        }

        public static T PayloadParam<T>(this T query, string name, string value, Func<bool> condition)
            where T : IQueryBuilder
        {
            if (!condition())
                return query;
            return PayloadParam(query, name, value);
        }

        public static T Header<T>(this T query, string name, string value)
            where T : IQueryBuilder
        {
            query.HttpHeaders[name] = value;
            return query;
        }

        public static T ContentType<T>(this T query, string contentType)
            where T : IQueryBuilder
        {
            // On a multipart builder, this must start with 'multipart/form-data; boundary=' or the
            // setter throws.
            query.ContentType = contentType;
            return query;
        }

        public static T ParameterComparer<T>(this T query, IComparer<string> comparer)
            where T : IQueryBuilder
        {
            query.SetParametersComparer(comparer);
            return query;
        }
    }
}
