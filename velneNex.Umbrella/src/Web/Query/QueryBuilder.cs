/*
 * Collects the pieces of an HTTP request before it runs: base address, query parameters, body
 * parameters, headers, method, content type and an optional body stream. Uri sorts query
 * parameters with a settable comparer, ordinal by default, before encoding them. As a result, the
 * same parameters give the same URI whatever order they were added in. GetRequestStream builds a
 * url-encoded body from PayloadParameters, or else returns the stream that was set, and it throws
 * if both are present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommonServiceLocator;

namespace velneNex.Umbrella.Web.Query
{
    internal class QueryBuilder : IQueryBuilder, IServiceLocatorProvider
    {
        private Uri _baseUri;
        private IComparer<string> _comparer = StringComparer.Ordinal;

        public QueryBuilder(Uri uri, IServiceLocator serviceLocator)
        {
            _baseUri = uri;
            HttpHeaders = new Dictionary<string, string>();
            Parameters = new Dictionary<string, string>();
            PayloadParameters = new Dictionary<string, string>();
            ServiceLocator = serviceLocator;
        }

        public IDictionary<string, string> HttpHeaders { get; private set; }
        public IDictionary<string, string> Parameters { get; private set; }
        public IDictionary<string, string> PayloadParameters { get; private set; }

        public void SetParametersComparer(IComparer<string> comparer)
        {
            _comparer = comparer;
        }

        public Uri Uri
        {
            get
            {
                // With no parameters, the base URI is returned as is.
                if (!Parameters.Any())
                    return _baseUri;
                return UriFactory.Create(_baseUri, Parameters.OrderBy(a => a.Key, _comparer));
            }
        }

        public virtual string Method { get; set; }

        public virtual string ContentType { get; set; }
        /// <summary>
        /// Only subclasses can read this directly; other callers get the body through
        /// GetRequestStream.
        /// </summary>
        public Stream RequestStream { protected get; set; }

        public virtual Stream GetRequestStream()
        {
            if (PayloadParameters.Any())
            {
                if (RequestStream != null)
                    throw new InvalidOperationException("Cannot set both RequestStream and PayloadParameters");

                var stream = new MemoryStream();
                // UTF-8 without a byte-order mark, so the body starts with the first parameter.
                var streamWriter = new StreamWriter(stream, new UTF8Encoding(false));
                // Body parameters are sorted with the default comparer rather than _comparer. For
                // example, b=2 and a=1 become 'a=1&b=2'.
                streamWriter.Write(UriFactory.CreateUrlEncodedParameters(PayloadParameters.OrderBy(x => x.Key).ToList()));
                streamWriter.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                return stream;
            }
            return RequestStream;
        }

        public IQueryBuilder AppendPath(string value)
        {
            _baseUri = new Uri(_baseUri + value);
            return this;
        }

        public IServiceLocator ServiceLocator { get; private set; }
    }
}
