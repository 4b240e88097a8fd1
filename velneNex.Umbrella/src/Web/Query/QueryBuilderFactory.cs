/*
 * Creates query builders for each HTTP verb, passing its service locator to every builder. GET
 * builders carry no body or content type. POST, PUT and DELETE builders take an optional body
 * stream and content type. A multipart POST gets a MultipartQueryBuilder, whose method and content
 * type are fixed.
 */
using System;
using System.IO;
using CommonServiceLocator;

namespace velneNex.Umbrella.Web.Query
{
    public class QueryBuilderFactory : IQueryBuilderFactory
    {
        /// <summary>
        /// Given to each builder, so later steps such as deserialization resolve services from this
        /// same locator.
        /// </summary>
        private readonly IServiceLocator _serviceLocator;

        public QueryBuilderFactory(IServiceLocator serviceLocator)
        {
            _serviceLocator = serviceLocator;
        }

        IQueryBuilder IQueryBuilderFactory.Get(Uri baseUri)
        {
            return new QueryBuilder(baseUri, _serviceLocator) { Method = "GET" };
        }

        IQueryBuilder IQueryBuilderFactory.Post(Uri baseUri, Stream requestStream, string contentType)
        {
            return new QueryBuilder(baseUri, _serviceLocator) { Method = "POST", ContentType = contentType, RequestStream = requestStream };
        }

        IQueryBuilder IQueryBuilderFactory.Put(Uri baseUri, Stream requestStream, string contentType)
        {
            return new QueryBuilder(baseUri, _serviceLocator) { Method = "PUT", ContentType = contentType, RequestStream = requestStream };
        }

        IQueryBuilder IQueryBuilderFactory.Delete(Uri baseUri, Stream requestStream, string contentType)
        {
            return new QueryBuilder(baseUri, _serviceLocator) { Method = "DELETE", ContentType = contentType, RequestStream = requestStream };
        }

        IMultipartQueryBuilder IQueryBuilderFactory.PostMultipart(Uri baseUri)
        {
            return new MultipartQueryBuilder(baseUri, _serviceLocator);
        }
    }
}
