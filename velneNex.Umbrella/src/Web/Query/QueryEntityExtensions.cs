/*
 * Pairs an observable with the query that produced it. QueryEntity forwards each subscription
 * straight to the wrapped source, adding no buffering or sharing, and exposes the query alongside
 * the values.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Patterns.Serialization;
using velneNex.Umbrella.Services.Diagnostics;

namespace velneNex.Umbrella.Web.Query
{
    public static class QueryEntityExtensions
    {
        private class QueryEntity<T> : IQueryEntity<T>
        {
            private readonly IObservable<T> _source;

            public QueryEntity(IQuery query, IObservable<T> source)
            {
                Query = query;
                _source = source;
            }

            public IQuery Query { get; private set; }

            IDisposable IObservable<T>.Subscribe(IObserver<T> observer)
            {
                // Every subscription subscribes the source again; when the source leads back to a
                // QueryExecution, that sends a new request.
                return _source.Subscribe(observer);
            }
        }

        public static IQueryEntity<T> AsQueryEntity<T>(this IObservable<T> source, IQuery query)
        {
            return new QueryEntity<T>(query, source);
        }
    }
}
