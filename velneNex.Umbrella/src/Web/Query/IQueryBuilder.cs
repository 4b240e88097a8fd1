using System;
using System.Collections.Generic;
using System.IO;

namespace velneNex.Umbrella.Web.Query
{
    public interface IQueryBuilder : IServiceLocatorProvider
    {
        /// <summary>
        /// The base address with the query string parameters.
        /// </summary>
        Uri Uri { get; }

        string Method { get; set; }

        string ContentType { get; set; }

        IDictionary<string, string> Parameters { get; }

        IDictionary<string, string> PayloadParameters { get; }

        IDictionary<string, string> HttpHeaders { get; }

        /// <summary>
        /// The request body, or null when there is none.
        /// </summary>
        Stream GetRequestStream();

        IQueryBuilder AppendPath(string value);

        void SetParametersComparer(IComparer<string> comparer);
    }
}
