/*
 * Deserializes response bodies with the ISerializer from a service locator, timing each call under
 * 'Deserialization'. The observable overload prefers the locator carried by its source, such as a
 * QueryExecution, and falls back to ServiceLocator.Current. The single-response overload always
 * uses ServiceLocator.Current. ToEntity chains deserialization, Trim and the wrapper that keeps
 * the query with the results.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Linq;
using CommonServiceLocator;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Patterns.Serialization;
using velneNex.Umbrella.Services.Diagnostics;

namespace velneNex.Umbrella.Web.Query
{
    public static class QueryResponseExtensions
    {
        public static IObservable<T> Deserialize<T>(this IObservable<QueryResponse> source)
        {
            var serviceLocator = source is IServiceLocatorProvider
                ? ((IServiceLocatorProvider)source).ServiceLocator
                : ServiceLocator.Current;

            // The serializer is resolved once, when the pipeline is built, not for each response.
            var deserializer = serviceLocator.GetInstance<ISerializer>();
            return source.Select(response =>
            {
                using (Performance.Measure("Deserialization"))
                    return deserializer.Deserialize<T>(response.Stream);
            });
        }

        public static T Deserialize<T>(this QueryResponse queryResponse)
        {
            var deserializer = ServiceLocator.Current.GetInstance<ISerializer>();
            using (Performance.Measure("Deserialization"))
                return deserializer.Deserialize<T>(queryResponse.Stream);
        }

        public static IQueryEntity<T> ToEntity<T>(this IQuery source)
            where T : class
        {
            return source.Deserialize<T>()
                .Trim()
                .AsQueryEntity(source);
        }
    }
}
