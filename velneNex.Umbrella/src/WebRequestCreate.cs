using System;
using System.Net;

namespace velneNex.Umbrella
{
    /// <summary>
    /// Creates requests through the registered WebRequest prefixes, so http and https URIs give
    /// HttpWebRequest.
    /// </summary>
    public class WebRequestCreate : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            return WebRequest.Create(uri);
        }
    }
}
