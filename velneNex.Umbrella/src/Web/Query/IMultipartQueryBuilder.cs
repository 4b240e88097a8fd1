using System;
using System.IO;

namespace velneNex.Umbrella.Web.Query
{
    public interface IMultipartQueryBuilder : IQueryBuilder
    {
        /// <summary>
        /// The stream is asked for when the body is built.
        /// </summary>
        void AddPart(string partName, Func<Stream> getStream, string contentType = "application/octet-stream", string filename = null);
    }
}
