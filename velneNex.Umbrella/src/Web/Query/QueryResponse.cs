/*
 * Holds the headers and body stream of one HTTP response. The stream comes straight from the web
 * response and is not buffered here.
 */
using System.IO;
using System.Net;

namespace velneNex.Umbrella.Web.Query
{
    public class QueryResponse
    {
        public QueryResponse(WebHeaderCollection headers, Stream stream)
        {
            Stream = stream;
            Headers = headers;
        }

        public WebHeaderCollection Headers { get; private set; }
        public Stream Stream { get; private set; }
    }
}
