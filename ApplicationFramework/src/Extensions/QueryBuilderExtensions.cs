/*
 * Extends a query builder in two ways: it moves the builder's query parameters into its payload,
 * and it turns the builder plus one storage file into a background multipart upload.
 * ToBackgroundQuery reads PayloadParameters when it builds the stream provider, so calling
 * ParamsToPayload first makes the ordinary parameters part of the uploaded form too. Both services
 * the upload needs come from the builder's own service locator.
 */
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Query;
using ApplicationFramework.Utils.SteamProviders;
using System.IO;
using log4net;
using CommonServiceLocator;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Diagnostics;
using velneNex.Umbrella.Web;
using velneNex.Umbrella.Web.Query;
using ApplicationFramework.Storage;

namespace ApplicationFramework.Extensions
{
    /// <summary>
    /// Template framework helpers for QueryBuilder
    /// </summary>
	public static class QueryBuilderExtensions
	{
        /// <summary>
        /// Changes the builder in place and returns that same instance, so it can be chained ahead
        /// of ToBackgroundQuery.
        /// </summary>
        public static IQueryBuilder ParamsToPayload(this IQueryBuilder builder)
        {
            // Merge must run before Clear; clearing first would drop the parameters before they
            // reach the payload.
            builder.PayloadParameters.Merge(builder.Parameters);
            builder.Parameters.Clear();
            return builder;
        }

        /// <summary>
        /// Only fileType has a non-null default, a generic binary type; fileNameValue and extraData
        /// may be left null.
        /// </summary>
        public static IAsyncValue<Unit> ToBackgroundQuery(this IQueryBuilder builder, string requestTypeName, IStorageFile file, string fileParamName, string fileType = "application/octet-stream", string fileNameValue=null, IDictionary<string, string> extraData=null)
        {
            // The builder's ServiceLocator must be able to supply both ISchedulers and
            // IBackgroundTransferService, or this call fails.
            ISchedulers schedulers = builder.ServiceLocator.GetInstance<ISchedulers>();
            var backgroundTransferService = builder.ServiceLocator.GetInstance<IBackgroundTransferService>();
            // The stream provider gets the file's path rather than the file object, along with the
            // current payload parameters and the builder's service locator.
            return new BackgroundQueryExecution(
                schedulers,
                builder,
                backgroundTransferService,
                requestTypeName,
                new ParameteredMultiPartStreamProvider(builder.PayloadParameters, file.Path, fileParamName, fileType, fileNameValue, false)
                {
                    ServiceLocator = builder.ServiceLocator
                },
                TransferPreference.None,
                extraData);
        }
    }
}
