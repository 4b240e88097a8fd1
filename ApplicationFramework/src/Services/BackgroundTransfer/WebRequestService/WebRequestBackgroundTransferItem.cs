/*
 * Holds a request's address, headers, content and extra data, and forwards Enqueue, Cancel and
 * Remove to the service that created it.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Utils.SteamProviders;
using velneNex.Umbrella;

namespace ApplicationFramework.Services.BackgroundTransfer.WebRequestService
{
	/// <summary>
	/// An in-memory transfer of the web request service; it lives only as long as the service.
	/// </summary>
	public class WebRequestBackgroundTransferItem : IBackgroundTransferItem
	{
		private readonly WebRequestBackgroundTransferService _service;

		/// <summary>
		/// Internal, so only code in this assembly can create an item.
		/// </summary>
		internal WebRequestBackgroundTransferItem(WebRequestBackgroundTransferService service, string scope, string uri)
		{
			_service = service;
			// The N format gives 32 hex digits without hyphens, for example
			// 0f8fad5bd9cb469fa16570867728950e.
			Id = Guid.NewGuid().ToString("N");
			Scope = scope;
			Uri = uri;
			// Headers and extra data start empty rather than null, so callers can add to them at
			// once.
			Headers = new Dictionary<string, string>();
			ExtraData = new Dictionary<string, string>();
		}

		public string Id { get; private set; }

		public string Uri { get; private set; }

		public string Scope { get; private set; }

		public DateTime? EnqueuedDate { get; internal set; }

		public DateTime? LastUpdateDate { get; internal set; }

		public string Method { get; set; }

		public IDictionary<string, string> ExtraData { get; private set; }

		public TransferPreference TransferPreference { get; set; }

		public IDictionary<string, string> Headers { get; private set; }

		public IStreamProvider UploadContent { get; set; }

		public IStreamProvider DownloadContent { get; set; }

		public IAsyncValue<IObservable<BackgroundTransferStatus>> Enqueue(IScheduler scheduler)
		{
			return _service.Enqueue(this, scheduler);
		}

		public IAsyncValue<Unit> Cancel(IScheduler scheduler)
		{
			// Cancel and Remove wrap a plain service call in an async value that runs on the given
			// scheduler.
			return AsyncValue.DeferredStart(() =>
			{
				_service.Cancel(this);
				return Unit.Default;
			}, scheduler);
		}

		public IAsyncValue<Unit> Remove(IScheduler scheduler)
		{
			return AsyncValue.DeferredStart(() =>
			{
				_service.Remove(this);
				return Unit.Default;
			}, scheduler);
		}
	}
}
