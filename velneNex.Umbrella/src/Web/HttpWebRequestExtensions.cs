/*
 * Wraps HttpWebRequest's Begin/End asynchronous pairs in Rx observables, one for the request body
 * stream and one for the response. The response path starts a performance measurement in
 * BeginGetResponse, passes it as the async state, and disposes it when EndGetResponse returns or
 * throws. Errors other than cancellation have their response body read and logged at debug level.
 * They are rethrown as WebExceptionWithResponse when that body has a value.
 */
using System;
using System.IO;
using System.Net;
using System.Reactive.Linq;
using System.Reflection;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Services.Diagnostics;

namespace velneNex.Umbrella.Web
{
    public static class HttpWebRequestExtensions
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static IObservable<Stream> AsObservableRequest(this HttpWebRequest request)
        {
            // The trailing () invokes the function that FromAsyncPattern returns, which produces
            // the observable. Null streams are filtered out.
            return Observable.FromAsyncPattern<Stream>(request.BeginGetRequestStream, request.EndGetRequestStream)().Where(r => r != null);
        }

        public static IObservable<HttpWebResponse> AsObservableResponse(this HttpWebRequest request)
        {
            return Observable.FromAsyncPattern<HttpWebResponse>(
                    (ac, s) =>
                    {
                        var t = Performance.Measure("WebRequest");
                        return request.BeginGetResponse(ac, t);
                    },
                    ar =>
                    {
                        // This is the measurement handed in as state by the Begin delegate above.
                        var disposable = (IDisposable)ar.AsyncState;
                        try
                        {
                            // A response that is not an HttpWebResponse becomes null here and is
                            // then dropped by the Where filter.
                            return request.EndGetResponse(ar) as HttpWebResponse;
                        }
                        catch (WebException exc)
                        {
                            // A cancelled request is rethrown as is, without reading any response.
                            if (exc.Status == WebExceptionStatus.RequestCanceled)
                                throw;
                            // Reads the error response's body into a string when the exception
                            // carries a response.
                            var responseContent = exc.Response.SelectOrDefault(r => r.GetResponseStream().ReadToEnd());
                            if (_log.IsDebugEnabled)
                                _log.DebugFormat("Error: {0}\nUrl: {1}\nPayload:\n{2}", exc.Message, request.RequestUri, responseContent);
                            if (responseContent.HasValue())
                                throw new WebExceptionWithResponse(exc.Message, exc, responseContent);
                            throw;
                        }
                        finally
                        {
                            if (disposable != null)
                                disposable.Dispose();
                        }
                    })().Where(r => r != null);
        }
    }
}
