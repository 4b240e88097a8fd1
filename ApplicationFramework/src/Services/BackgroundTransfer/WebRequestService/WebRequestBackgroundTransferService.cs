/*
 * Runs HTTP uploads and downloads through a WebRequest factory, holding at most a fixed number of
 * pending requests. Items call Enqueue, which finds or creates a PendingRequest keyed by item Id,
 * starts it unless the service is paused, and pushes its status subject to any scope subject made
 * by ObserveScope. Each PendingRequest subscribes to RequestBuilder.CreateRequest, which sends
 * upload content first when there is any and then writes the response into the item's download
 * content, forwarding statuses into the subject. When a transfer errors or completes, the request
 * calls back into Remove, which drops it from the shared list and disposes it. Start must run
 * before Enqueue, and Resume fails before Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Extensions;
using ApplicationFramework.Utils.SteamProviders;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace ApplicationFramework.Services.BackgroundTransfer.WebRequestService
{
	public class WebRequestBackgroundTransferService : IBackgroundTransferService, IDisposable
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly ISchedulers _schedulers;
		private readonly int _maxSimultaneousRequest;
		private readonly RequestBuilder _requestBuilder;
		private readonly BackgroundTransferStats _stats = new BackgroundTransferStats();
		/// <summary>
		/// Shared list guarded by locking on itself; its count against _maxSimultaneousRequest
		/// decides whether a new item is refused.
		/// </summary>
		private readonly List<PendingRequest> _pendingRequests = new List<PendingRequest>();
		/// <summary>
		/// One plain Subject per scope, created lazily by ObserveScope; Enqueue pushes each
		/// request's subject into the matching one, so requests enqueued before a scope is observed
		/// are not replayed to it.
		/// </summary>
		private readonly IDictionary<string, ISubject<IBackgroundTransferItemStatusObservable>> _scopes = new Dictionary<string, ISubject<IBackgroundTransferItemStatusObservable>>();
		private ReplaySubject<ServiceState> _state;

		private bool _isStarted;
		private bool _isPaused;
		private bool _isDisposed;

		public WebRequestBackgroundTransferService(ISchedulers schedulers, IWebRequestCreate webRequestFactory, int maxSimultaneousRequest)
		{
			_schedulers = schedulers;
			_maxSimultaneousRequest = maxSimultaneousRequest;
			// A replay buffer of one lets a late subscriber to State get the current state at
			// once; the service starts out Stopped.
			_state = new ReplaySubject<ServiceState>(1, _schedulers.ThreadPool);
			_state.OnNext(ServiceState.Stopped);

			// The builder shares _stats, so all transfers feed the same statistics, and it also
			// uses the request limit as the HTTP connection limit.
			_requestBuilder = new RequestBuilder(schedulers, webRequestFactory, _stats, maxSimultaneousRequest);
		}

		public IBackgroundTransferItem Create(string scope, string uri)
		{
			return new WebRequestBackgroundTransferItem(this, scope, uri);
		}

		/// <summary>
		/// Pages over the pending requests of one scope with a zero-based page: page 2 with perPage
		/// 10 skips 20 and takes up to 10. ToArray runs inside the lock, so the caller gets a
		/// snapshot.
		/// </summary>
		public IAsyncValue<IEnumerable<IBackgroundTransferItemStatusObservable>> GetQueue(string scope, int page, int perPage, IScheduler scheduler)
		{
			return AsyncValue.DeferredStart(
				() =>
				{
					lock (_pendingRequests)
						return _pendingRequests
							.Select(s => s.Subject)
							.Where(i => scope.Equals(i.Item.Scope))
							.Skip(page * perPage)
							.Take(perPage)
							.ToArray();
				},
				scheduler
			);
		}

		/// <summary>
		/// The expression is compiled on every call, then tested under the lock against the item of
		/// each pending request.
		/// </summary>
		public IAsyncValue<bool> IsInQueue(System.Linq.Expressions.Expression<Func<IBackgroundTransferItem, bool>> equalityComparer, IScheduler scheduler)
		{
			return AsyncValue.DeferredStart(
				() =>
				{
					var compiledComparer = equalityComparer.Compile();
					lock (_pendingRequests)
						return _pendingRequests.Any(s => compiledComparer(s.Subject.Item));
				},
				scheduler
			);
		}

		/// <summary>
		/// Keeps the items whose comparer matches some pending request; a comparer is compiled per
		/// item and the lock is taken per item, so the list may change between two items.
		/// </summary>
		public IAsyncValue<IEnumerable<T>> AreInQueue<T>(
			IEnumerable<T> items,
			Func<T, System.Linq.Expressions.Expression<Func<IBackgroundTransferItem, bool>>> equalityComparerFactory,
			IScheduler scheduler
		)
		{
			return AsyncValue.DeferredStart(
				() => items.Where(i =>
				{
					var equalityComparer = equalityComparerFactory(i);
					var compiledComparer = equalityComparer.Compile();
					lock (_pendingRequests)
						return _pendingRequests.Any(s => compiledComparer(s.Subject.Item));
				}).ToArray(),
				scheduler
			);
		}

		/// <summary>
		/// Defer makes the registration happen at subscription time; FindOrCreate returns the same
		/// subject for the same scope, so all subscribers of a scope share it.
		/// </summary>
		public IObservable<IBackgroundTransferItemStatusObservable> ObserveScope(string scope)
		{
			return
				Observable.Defer(() =>
				{
					_log.InfoFormat("Register transfer type : {0}", scope);
					lock (_scopes)
						lock (_pendingRequests)
							return _scopes.FindOrCreate(scope, () => new Subject<IBackgroundTransferItemStatusObservable>());
				}).SubscribeOn(_schedulers.ThreadPool);
		}

		/// <summary>
		/// If Pause ran before Start, the state goes straight to Paused instead of Working.
		/// </summary>
		public IAsyncValue<Unit> Start(IScheduler scheduler)
		{
			return AsyncValue.DeferredStart(
				() =>
				{
					_log.Info("Start WebRequestBgTransferService");
					_isStarted = true;
					_state.OnNext(_isPaused ? ServiceState.Paused : ServiceState.Working);

					return Unit.Default;
				},
				scheduler
			);
		}

		public IBackgroundTransferStats Stats
		{
			get { return _stats; }
		}

		/// <summary>
		/// Returns the free slots: a limit of 4 with 3 pending gives 1; before Start it gives 0.
		/// </summary>
		public IAsyncValue<int> CanEnqueue(IScheduler scheduler, int count = 1)
		{
			return AsyncValue.DeferredStart(
				() => _isStarted
					? _maxSimultaneousRequest - _pendingRequests.Count
					: 0,
				scheduler
			);
		}

		/// <summary>
		/// The flag also makes later Enqueue calls hold new requests without starting them.
		/// </summary>
		public IAsyncValue<Unit> Pause(IScheduler scheduler)
		{
			return AsyncValue.DeferredStart(
				() =>
				{
					_isPaused = true;
					lock (_pendingRequests)
						_pendingRequests.ForEach(t => t.PauseTransfer());
					_state.OnNext(ServiceState.Paused);

					return Unit.Default;
				},
				scheduler
			);
		}

		/// <summary>
		/// The started check happens at call time, not at subscription; StartTransfer does nothing
		/// for requests that are still running.
		/// </summary>
		public IAsyncValue<Unit> Resume(IScheduler scheduler)
		{
			if (!_isStarted) return Observable.Throw<Unit>(new InvalidOperationException("Cannot resume service if not started."), scheduler).AsAsyncValue();
			return AsyncValue.DeferredStart(
				() =>
				{
					_isPaused = false;
					lock (_pendingRequests)
						_pendingRequests.ForEach(r => r.StartTransfer(scheduler));
					_state.OnNext(ServiceState.Working);

					return Unit.Default;
				},
				scheduler
			);
		}

		/// <summary>
		/// DistinctUntilChanged drops repeats, such as a second Pause.
		/// </summary>
		public IObservable<ServiceState> State
		{
			get { return _state.DistinctUntilChanged(); }
		}

		/// <summary>
		/// Enqueuing an Id that is already pending reuses its request and returns the same subject,
		/// while a new Id throws EnqueueLimitException when the list is full.
		/// </summary>
		internal IAsyncValue<IObservable<BackgroundTransferStatus>> Enqueue(WebRequestBackgroundTransferItem item, IScheduler scheduler)
		{
			return AsyncValue.DeferredStart(
				() =>
				{
					if (!_isStarted) throw new InvalidOperationException("Cannot enqueue item while service not started.");

					var request = FindOrCreatePendingRequest(item);
					item.EnqueuedDate = DateTime.UtcNow;
					item.LastUpdateDate = DateTime.UtcNow;
					if (!_isPaused) request.StartTransfer(scheduler);
					lock (_scopes)
						_scopes.GetValueOrDefault(item.Scope)
							.Maybe(s => s.OnNext(request.Subject));

					return request.Subject;
				},
				scheduler
			);
		}

		/// <summary>
		/// The transfer is stopped before the CancelException is pushed, so no later status reaches
		/// the subject after the error; disposing then releases the subject.
		/// </summary>
		internal void Cancel(WebRequestBackgroundTransferItem item)
		{
			var request = FindPendingRequest(item);
			if (request != null)
			{
				RemovePendingRequest(request);
				request.StopTransfer();
				request.Subject.OnError(new CancelException());
				request.Dispose();
				item.LastUpdateDate = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Passed to each PendingRequest as its finalize callback, so it runs after a transfer
		/// errors or completes; it does nothing when the item was already removed, for example by
		/// Cancel.
		/// </summary>
		internal void Remove(WebRequestBackgroundTransferItem item)
		{
			var request = FindPendingRequest(item);
			if (request != null)
			{
				RemovePendingRequest(request);
				request.Dispose();
				item.LastUpdateDate = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// The limit is checked only in the factory, so an item already pending is never refused.
		/// </summary>
		private PendingRequest FindOrCreatePendingRequest(WebRequestBackgroundTransferItem item)
		{
			lock (_pendingRequests)
				return _pendingRequests.FindOrCreate(
					pendingRequest => pendingRequest.Subject.Item.Id.Equals(item.Id),
					() =>
					{
						if (_pendingRequests.Count >= _maxSimultaneousRequest)
							throw new EnqueueLimitException(_maxSimultaneousRequest);

						return new PendingRequest(
							item,
							_requestBuilder,
							Remove,
							_schedulers
						);
					}
				);
		}

		private PendingRequest FindPendingRequest(WebRequestBackgroundTransferItem item)
		{
			lock (_pendingRequests)
				return _pendingRequests.FirstOrDefault(pendingRequest => pendingRequest.Subject.Item.Id.Equals(item.Id));
		}

		private void RemovePendingRequest(PendingRequest request)
		{
			lock (_pendingRequests)
				_pendingRequests.Remove(request);
		}

		/// <summary>
		/// The lock makes only the first call go on; Stopped is emitted before the subject is
		/// disposed so State subscribers see it.
		/// </summary>
		public void Dispose()
		{
			lock (this)
			{
				if (_isDisposed) return;
				_isDisposed = true;
			}

			_pendingRequests.ForEach(r => r.Dispose());
			_state.OnNext(ServiceState.Stopped);
			_state.SafeDispose();
			_state = null;
		}

		/// <summary>
		/// Owns one item's transfer subscription and its status subject.
		/// </summary>
		private class PendingRequest : IDisposable
		{
			private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

			private readonly WebRequestBackgroundTransferItem _item;
			private readonly RequestBuilder _requestBuilder;
			private readonly Action<WebRequestBackgroundTransferItem> _finalize;
			private readonly ISchedulers _schedulers;

			private IDisposable _transferSubscription;
			private bool _isDisposed;
			/// <summary>
			/// Set when the latest status has an upload percentage within 0.01 of 1, e.g. 0.995.
			/// </summary>
			private bool _isUploadCompleted;

			public PendingRequest(WebRequestBackgroundTransferItem item, RequestBuilder requestBuilder, Action<WebRequestBackgroundTransferItem> finalize, ISchedulers schedulers)
			{
				_item = item;
				_requestBuilder = requestBuilder;
				_finalize = finalize;
				_schedulers = schedulers;

				Subject = new BackgroundTransferItemStatusSubject<WebRequestBackgroundTransferItem>(item, _schedulers);
			}

			public BackgroundTransferItemStatusSubject<WebRequestBackgroundTransferItem> Subject { get; private set; }

			/// <summary>
			/// Only one subscription runs at a time; the Finally clears the field when the pipeline
			/// ends or is disposed, so a later StartTransfer, as from Resume, builds a fresh
			/// request through Defer and sends everything again.
			/// </summary>
			public void StartTransfer(IScheduler scheduler)
			{
				CheckDisposed();
				if (_transferSubscription != null) return;
				// Do(Subject) forwards every status, error and completion to observers before
				// _finalize removes the request from the service.
				_transferSubscription = Observable.Defer(() => _requestBuilder.CreateRequest(_item))
					.Do(status => { _isUploadCompleted = Math.Abs(status.UploadPercentage - 1) < 0.01; })
					.Finally(() => { _transferSubscription = null; })
					.SubscribeOn(scheduler)
					.Do(Subject)
					.Do(
						// Next
						status => { },
						// Error
						_ => _finalize(_item),
						// Completed
						() => _finalize(_item)
					)
					.Subscribe(
						_ => { },
						e => _log.Warn("A bg transfer failed", e),
						() => _log.Info("A bg transfer completed")
					);
			}

			/// <summary>
			/// A request whose upload has reached 100% keeps running on Pause, so its response can
			/// still be read.
			/// </summary>
			public void PauseTransfer()
			{
				if (_isUploadCompleted) return;
				StopTransfer();
			}

			/// <summary>
			/// Disposing the subscription runs the Finally in CreateRequest, which aborts the web
			/// request.
			/// </summary>
			public void StopTransfer()
			{
				CheckDisposed();
				_transferSubscription.SafeDispose();
			}

			private void CheckDisposed()
			{
				if (_isDisposed) throw new ObjectDisposedException("Pending request disposed.");
			}

			/// <summary>
			/// The lock makes only the first call go on.
			/// </summary>
			public void Dispose()
			{
				lock (this)
				{
					if (_isDisposed) return;
					_isDisposed = true;
				}

				_transferSubscription.SafeDispose();
				_transferSubscription = null;
				Subject.Dispose();
			}
		}

		private class RequestBuilder
		{
			/// <summary>
			/// Applies separately to getting the request stream and to getting the response.
			/// </summary>
			private static readonly TimeSpan _beginEndTimeout = TimeSpan.FromSeconds(120);

			private readonly ISchedulers _schedulers;
			private readonly IWebRequestCreate _webRequestFactory;
			private readonly BackgroundTransferStats _stats;
			private readonly int _maxSimultaneousConnections;

			public RequestBuilder(ISchedulers schedulers, IWebRequestCreate webRequestFactory, BackgroundTransferStats stats, int maxSimultaneousConnections)
			{
				_schedulers = schedulers;
				_webRequestFactory = webRequestFactory;
				_stats = stats;
				_maxSimultaneousConnections = maxSimultaneousConnections;
			}


			/// <summary>
			/// A new WebRequest is built on every call. The method is set only when HasValue holds,
			/// and every item header is copied.
			/// </summary>
			public IObservable<BackgroundTransferStatus> CreateRequest(WebRequestBackgroundTransferItem item)
			{
				var request = _webRequestFactory.Create(new Uri(item.Uri));
				if (item.Method.HasValue()) request.Method = item.Method;
				item.Headers.ForEach(h => request.Headers.Add(h.Key, h.Value));
				item.UploadContent.Maybe(p => { request.ContentType = p.ContentType; });

				// With upload content, Concat subscribes to the download only after the upload
				// completes.
				var observable = item.UploadContent == null
					? ObserveDownload(item, request)
					: ObserveUpload(item, request)
						.Concat(ObserveDownload(item, request));

				// On any end, whether completion, error or unsubscription, the request is aborted
				// and any exception from Abort is swallowed.
				return observable
					.Do(_ => item.LastUpdateDate = DateTime.UtcNow)
					.Finally(
						() =>
						{
							try
							{
								request.Abort();
							}
							catch (Exception) { }
						}
					)
					.UpdateStats(_stats);
			}

			/// <summary>
			/// Both the connection group name and the connection limit are set only when the stream
			/// opens; the limit applies only to HttpWebRequest.
			/// </summary>
			private IObservable<BackgroundTransferStatus> ObserveUpload(WebRequestBackgroundTransferItem item, WebRequest request)
			{
				return item.UploadContent.GetStream(StreamMode.Read, _schedulers.ThreadPool)
						.SelectMany(
							(stream) =>
							{
								request.ConnectionGroupName = "BgTransfer";
								request.Maybe<HttpWebRequest>(r => { r.ServicePoint.ConnectionLimit = _maxSimultaneousConnections; });
								// A seekable stream has a known length, so the body is streamed
								// with buffering turned off instead of being held in memory.
								if (stream.CanSeek)
								{
									request.ContentLength = stream.Length;
									request.Maybe<HttpWebRequest>(r => r.AllowWriteStreamBuffering = false);
								}
								// The request stream must arrive within the timeout;
								// CopyToWithProgress reports progress and closes both streams when
								// it is done.
								return Observable.FromAsyncPattern<Stream>(request.BeginGetRequestStream, request.EndGetRequestStream)().Timeout(_beginEndTimeout, _schedulers.ThreadPool).Take(1, _schedulers.ThreadPool)
									.SelectMany(uploadStream => stream.CopyToWithProgress(_schedulers.ThreadPool, uploadStream, StreamCopyOptions.CloseSource | StreamCopyOptions.CloseDestination));
							}
						)
						.Select(progress => BackgroundTransferStatus.CreateUpload(progress.Percentage))
						.Do(
							_ => { },
							err => _log.ErrorFormat("Failed upload of {0} ({1}) : {2}", item.Id, item.Uri, err),
							() => _log.InfoFormat("Complete upload of {0} ({1})", item.Id, item.Uri)
						);
			}

			/// <summary>
			/// Defer holds off BeginGetResponse until subscription, which after an upload means
			/// after the body is sent.
			/// </summary>
			private IObservable<BackgroundTransferStatus> ObserveDownload(WebRequestBackgroundTransferItem item, WebRequest request)
			{
				return Observable.Defer(() =>
				{
					return
						Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)().Timeout(_beginEndTimeout, _schedulers.ThreadPool)
							.SelectMany(r =>
							{
								var responseStream = r.GetResponseStream();
								// The whole response is copied in one step, so exactly one
								// progress of length over length, i.e. 100%, is emitted; a null
								// response stream completes with no status.
								if (responseStream != null)
								{
									return item.DownloadContent.GetStream(StreamMode.Write, _schedulers.ThreadPool)
											.Select(stream => { using (stream) using (responseStream) { responseStream.CopyTo(stream); return stream.Length; } })
											.Select(length => new StreamExtension.Progress(length, length));
								}
								else return Observable.Empty<StreamExtension.Progress>(_schedulers.ThreadPool);
							})
							.Select(progress => BackgroundTransferStatus.CreateDownload(null, progress.Percentage));
				})
				.Do(
					_ => { },
					err => _log.ErrorFormat("Failed download of {0} ({1}) : {2}", item.Id, item.Uri, err),
					() => _log.InfoFormat("Complete download of {0} ({1})", item.Id, item.Uri)
				);
			}
		}
	}
}
