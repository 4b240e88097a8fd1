using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationFramework.Storage;
using Bradatro.Client.Contracts;
using Bradatro.Entities;
using velneNex.Umbrella.Web.Query;

namespace Bradatro.Client.Extensions
{
    /// <summary>
    /// Request building for the Bradatro service.
    /// </summary>
    public static class BradatroQueryBuilderExtensions
    {
        /// <summary>
        /// Appends one path segment: "album" + Endpoint("!") gives "album/!".
        /// </summary>
        public static IQueryBuilder Endpoint(this IQueryBuilder builder, string segment)
        {
            return builder.AppendPath("/" + segment);
        }

        /// <summary>
        /// Asks the service for a JSON reply.
        /// </summary>
        public static IQueryBuilder Json(this IQueryBuilder builder)
        {
            return builder.Param("format", "json");
        }

        /// <summary>
        /// Signs the request with the current login's OAuth token, for the given method or else the
        /// request's own; with paramsToPayload the parameters, oauth_* included, are sent in the body.
        /// </summary>
        public static IQueryBuilder Authenticated(this IQueryBuilder builder, string method = null, bool paramsToPayload = false)
        {
            return builder.Sign(method, paramsToPayload, builder.ServiceLocator.GetInstance<IAuthenticationService>().CurrentIdentity);
        }

        /// <summary>
        /// Signs the request without a user token.
        /// </summary>
        public static IQueryBuilder NotAuthenticated(this IQueryBuilder builder, string method = null, bool paramsToPayload = false)
        {
            return builder.Sign(method, paramsToPayload, null);
        }

        public static IQuery ToQuery(this IQueryBuilder builder, string method, bool paramsToPayload)
        {
            builder.Method = method;
            return builder.MoveParamsToPayload(method, paramsToPayload).ToQuery();
        }

        /// <summary>
        /// Moves the parameters to the payload; ToBackgroundQuery then queues the multipart upload
        /// of the file with them.
        /// </summary>
        public static BackgroundQueryBuilder ParamsToPayload(this IQueryBuilder builder, string requestTypeName, IStorageFile file, string fileParamName, string fileType, string fileName, IDictionary<string, string> extraData)
        {
            ApplicationFramework.Extensions.QueryBuilderExtensions.ParamsToPayload(builder);
            return new BackgroundQueryBuilder(() => ApplicationFramework.Extensions.QueryBuilderExtensions.ToBackgroundQuery(builder, requestTypeName, file, fileParamName, fileType, fileName, extraData));
        }

        private static IQueryBuilder Sign(this IQueryBuilder builder, string method, bool paramsToPayload, BradatroLogin login)
        {
            method = method ?? builder.Method;
            foreach (var parameter in OAuthSignature.Create(method, builder.Uri, builder.Parameters.Concat(builder.PayloadParameters).ToArray(), login))
                builder.Param(parameter.Key, parameter.Value);
            return builder.MoveParamsToPayload(method, paramsToPayload);
        }

        private static IQueryBuilder MoveParamsToPayload(this IQueryBuilder builder, string method, bool paramsToPayload)
        {
            // A GET has no body, so its parameters stay in the query.
            return paramsToPayload && !"GET".Equals(method, StringComparison.OrdinalIgnoreCase)
                ? ApplicationFramework.Extensions.QueryBuilderExtensions.ParamsToPayload(builder)
                : builder;
        }
    }
}
