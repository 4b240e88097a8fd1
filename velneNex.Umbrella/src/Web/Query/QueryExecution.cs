/*
 * Turns a query builder into a cold observable of responses. Each Subscribe creates a fresh
 * HttpWebRequest for the URI captured at construction and copies the builder's method and headers
 * onto it before starting the call. GET goes straight to the response. PUT, POST and DELETE first
 * open the request stream, copy the builder's body into it and close it, then request the
 * response. Only the first response is taken, and any other method throws NotSupportedException.
 * The builder's service locator is exposed, so deserialization downstream resolves services from
 * the same locator.
 */
using System;
using System.IO;
using System.Net;
using System.Reactive.Linq;
using System.Reflection;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using CommonServiceLocator;

namespace velneNex.Umbrella.Web.Query
{
    internal class QueryExecution : IQuery, IServiceLocatorProvider
    {
        private readonly IQueryBuilder _queryBuilder;
        private readonly IWebRequestCreate _webRequestProvider;

        #region Static

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion static

        public QueryExecution(IQueryBuilder queryBuilder, IWebRequestCreate webRequestProvider)
        {
            _queryBuilder = queryBuilder;
            _webRequestProvider = webRequestProvider;
            // The URI is read once here, so parameters added to the builder afterwards do not
            // change where the request goes.
            Uri = queryBuilder.Uri;
        }

        /// <summary>
        /// Executes the query and asynchronously gets the response body.
        /// </summary>
        public IDisposable Subscribe(IObserver<QueryResponse> observer)
        {
            IObservable<QueryResponse> observable;

            var webRequest = (HttpWebRequest)_webRequestProvider.Create(Uri);

            webRequest.Method = _queryBuilder.Method;
            webRequest.AllowAutoRedirect = true;
            foreach (var header in _queryBuilder.HttpHeaders)
                if (header.Key == "User-Agent") webRequest.UserAgent = header.Value;
                else if (header.Key == "Accept") webRequest.Accept = header.Value;
                else webRequest.Headers[header.Key] = header.Value;

            if (_log.IsDebugEnabled)
                _log.DebugFormat("{0} {1}", webRequest.Method, webRequest.RequestUri);

            // Kept in a factory so that, for requests with a body, the response is only requested
            // after the body has been written.
            var responseBuilder = new Func<IObservable<QueryResponse>>(() =>
                webRequest.AsObservableResponse().Select(wr => new QueryResponse(wr.Headers, wr.GetResponseStream())).Take(1));

            switch (webRequest.Method)
            {
                case "PUT":
                case "POST":
                case "DELETE":
                    // Defaults to form encoding, which matches the url-encoded body QueryBuilder
                    // builds from payload parameters.
                    webRequest.ContentType = _queryBuilder.ContentType ?? "application/x-www-form-urlencoded";
                    observable = webRequest.AsObservableRequest()
                        .Do(requestStream =>
                        {
                            // The using block closes the request stream after the copy step,
                            // before SelectMany asks for the response.
                            using (requestStream)
                                _queryBuilder.GetRequestStream().Maybe(inputStream => inputStream.CopyTo(requestStream));
                        })
                        .SelectMany(_ => responseBuilder());
                    break;
                case "GET":
                    observable = responseBuilder();
                    break;
                default:
                    throw new NotSupportedException("{0} is not supported".InvariantCultureFormat(webRequest.Method));
            }
            return observable.Subscribe(observer);
        }
        /// <seealso cref="IQuery.Uri"/>
        public Uri Uri { get; private set; }

        IServiceLocator IServiceLocatorProvider.ServiceLocator
        {
            get { return _queryBuilder.ServiceLocator; }
        }
    }
}
