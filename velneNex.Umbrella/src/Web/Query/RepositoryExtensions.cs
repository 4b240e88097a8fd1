/*
 * Starts a request against a repository's base URI. It resolves the IQueryBuilderFactory from the
 * repository's service locator and asks it for a builder of the wanted verb. The parameterless
 * Post and Delete pass a null body and content type, so QueryExecution later defaults the content
 * type to form encoding. PostFile is a multipart POST with one part holding the given stream.
 */
using System.IO;

namespace velneNex.Umbrella.Web.Query
{
    public static class RepositoryExtensions
    {
        public static IQueryBuilder Get(this IRepository repository)
        {
            var queryBuilderFactory = repository.ServiceLocator.GetInstance<IQueryBuilderFactory>();
            return queryBuilderFactory.Get(repository.BaseUri);
        }

        public static IQueryBuilder Post(this IRepository repository)
        {
            // With no body stream set, any payload parameters become the body.
            return repository.Post(null, null);
        }

        public static IQueryBuilder Post(this IRepository repository, Stream requestStream, string contentType)
        {
            var queryBuilderFactory = repository.ServiceLocator.GetInstance<IQueryBuilderFactory>();
            return queryBuilderFactory.Post(repository.BaseUri, requestStream, contentType);
        }

        public static IQueryBuilder Put(this IRepository repository, Stream requestStream = null, string contentType = null)
        {
            var queryBuilderFactory = repository.ServiceLocator.GetInstance<IQueryBuilderFactory>();
            return queryBuilderFactory.Put(repository.BaseUri, requestStream, contentType);
        }

        public static IQueryBuilder Delete(this IRepository repository)
        {
            return repository.Delete(null, null);
        }

        public static IQueryBuilder Delete(this IRepository repository, Stream requestStream, string contentType)
        {
            var queryBuilderFactory = repository.ServiceLocator.GetInstance<IQueryBuilderFactory>();
            return queryBuilderFactory.Delete(repository.BaseUri, requestStream, contentType);
        }

        /// <summary>
        /// The part is named 'photo' unless formPortName says otherwise, and uploadFilename becomes
        /// the part's filename attribute.
        /// </summary>
        public static IMultipartQueryBuilder PostFile(this IRepository repository, Stream requestStream, string uploadFilename, string contentType = "application/octet-stream", string formPortName = "photo")
        {
            var queryBuilder = repository.PostMultipart();
            // This resolves to the extension overload, which wraps the stream in a factory, so the
            // stream is only read when the body is built.
            queryBuilder.AddPart(formPortName, requestStream, contentType, uploadFilename);
            return queryBuilder;
        }

        public static IMultipartQueryBuilder PostMultipart(this IRepository repository)
        {
            var queryBuilderFactory = repository.ServiceLocator.GetInstance<IQueryBuilderFactory>();
            return queryBuilderFactory.PostMultipart(repository.BaseUri);
        }
    }
}
