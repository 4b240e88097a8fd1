/*
 * A WebException that keeps the original status and response and adds the error response body as
 * text.
 */
using System.Net;

namespace velneNex.Umbrella.Web
{
    public class WebExceptionWithResponse : WebException
    {
        public string ResponsePayload { get; private set; }

        public WebExceptionWithResponse(string message, WebException exc, string responsePayload) : base(message, exc, exc.Status, exc.Response)
        {
            ResponsePayload = responsePayload;
        }
    }
}
