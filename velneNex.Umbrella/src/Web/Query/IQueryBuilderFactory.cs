/*
 * Starts a query builder for each HTTP verb from a base address; the verbs that carry a body take
 * the request stream and its content type.
 */
using System;
using System.IO;

namespace velneNex.Umbrella.Web.Query
{
    public interface IQueryBuilderFactory
    {
        IQueryBuilder Get(Uri baseUri);

        IQueryBuilder Post(Uri baseUri, Stream requestStream, string contentType);

        IQueryBuilder Put(Uri baseUri, Stream requestStream, string contentType);

        IQueryBuilder Delete(Uri baseUri, Stream requestStream, string contentType);

        IMultipartQueryBuilder PostMultipart(Uri baseUri);
    }
}
