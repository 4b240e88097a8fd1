/*
 * Chainable helpers for adding stream parts to a multipart builder. Each Part overload returns the
 * same builder typed as T. The overloads that take a condition call it once, immediately, and skip
 * the part when it returns false. Every overload ends in AddPart, which wraps the given stream in
 * a factory that returns that same instance. The stream is therefore read when the body is built,
 * not when the part is added.
 */
using System;
using System.IO;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Web.Query
{
    public static class MultipartQueryBuilderExtensions
    {
        public static T Part<T>(this T queryBuilder, string partName, Stream stream) where T : IMultipartQueryBuilder
        {
            // Takes AddPart's defaults of 'application/octet-stream' and no filename.
            AddPart(queryBuilder, partName, stream);
            return queryBuilder;
        }

        public static T Part<T>(this T queryBuilder, string partName, Stream stream, string mimeType) where T : IMultipartQueryBuilder
        {
            AddPart(queryBuilder, partName, stream, mimeType);
            return queryBuilder;
        }

        public static T Part<T>(this T queryBuilder, string partName, Stream stream, string mimeType, string filename) where T : IMultipartQueryBuilder
        {
            AddPart(queryBuilder, partName, stream, mimeType, filename);
            return queryBuilder;
        }

        public static T Part<T>(this T query, string partName, Stream stream, Func<bool> condition) where T : IMultipartQueryBuilder
        {
            // The condition is evaluated now, not when the request is sent.
            if (!condition())
                return query;
            return Part(query, partName, stream);
        }

        public static T Part<T>(this T query, string partName, Stream stream, string mimeType, Func<bool> condition) where T : IMultipartQueryBuilder
        {
            if (!condition())
                return query;
            return Part(query, partName, stream, mimeType);
        }

        public static T Part<T>(this T query, string partName, Stream stream, string mimeType, string filename, Func<bool> condition) where T : IMultipartQueryBuilder
        {
            if (!condition())
                return query;
            return Part(query, partName, stream, mimeType, filename);
        }

        public static void AddPart(this IMultipartQueryBuilder builder, string partName, Stream stream, string contentType = "application/octet-stream", string filename = null)
        {
            // The closure captures the stream instance, so each call of the factory returns the
            // same stream, including its current position.
            builder.AddPart(partName, () => stream, contentType, filename);
        }
    }
}
