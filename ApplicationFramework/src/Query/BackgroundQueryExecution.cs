/*
 * Turns a built web query into a background transfer. On subscribe, it creates a transfer item for
 * the query's absolute URI and copies the method, headers, upload content, preference and any
 * extra data onto it. It then enqueues the item on the thread pool. The result only signals that
 * enqueueing finished: the Select drops the status stream that Enqueue yields, so progress has to
 * be followed through the transfer service instead.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Utils.SteamProviders;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Web.Query;

namespace ApplicationFramework.Query
{
    /// <summary>
    /// Runs a built query through the background transfer service: every Subscribe enqueues one new
    /// transfer in the scope named by the request type, and completes once it is queued.
    /// </summary>
    public class BackgroundQueryExecution : IAsyncValue<Unit>
    {
        private readonly ISchedulers _schedulers;
        private readonly IQueryBuilder _queryBuilder;
        private readonly IBackgroundTransferService _backgroundTransferService;
        private readonly string _requestTypeName;
        private readonly IStreamProvider _uploadContent;
        private readonly TransferPreference _transferPreference;
        private readonly IDictionary<string, string> _extraData;

        /// <summary>
        /// Only stores its arguments; no item is created until Subscribe.
        /// </summary>
        public BackgroundQueryExecution(ISchedulers schedulers, IQueryBuilder queryBuilder, IBackgroundTransferService backgroundTransferService, string requestTypeName, IStreamProvider uploadContent, TransferPreference transferPreference, IDictionary<string, string> extraData)
        {
            _schedulers = schedulers;
            _queryBuilder = queryBuilder;
            _backgroundTransferService = backgroundTransferService;
            _requestTypeName = requestTypeName;
            _uploadContent = uploadContent;
            _transferPreference = transferPreference;
            _extraData = extraData;
        }

        public IDisposable Subscribe(IObserver<Unit> observer)
        {
            // Defer makes each subscription build a fresh item and read the query builder's state
            // at that moment, not at construction.
            return Observable.Defer(() =>
                                    {
                                        var item = _backgroundTransferService.Create(_requestTypeName, _queryBuilder.Uri.AbsoluteUri);
                                        item.Method = _queryBuilder.Method;
                                        item.Headers.Merge(_queryBuilder.HttpHeaders);
                                        item.UploadContent = _uploadContent;
                                        item.TransferPreference = _transferPreference;
                                        _extraData.Maybe(d => item.ExtraData.AddRange(d));

                                        // Enqueue's status stream is discarded two lines below;
                                        // only the fact that it arrived is passed on as Unit.
                                        return item.Enqueue(_schedulers.ThreadPool);
                                    })
                             .SubscribeOn(_schedulers.ThreadPool)
                             .Select(_ => Unit.Default)
                             .Subscribe(observer);
        }
    }
}
