/*
 * Shows one pending upload in a list and keeps its flags in step with that transfer's status
 * stream. Once injected, it takes the item from the source and subscribes itself as the observer
 * on the thread pool. Each status sets the percentage and the waiting or running flags. The
 * stream's end marks the item as completed, and a failure marks it as either cancelled or in
 * error. The Remove command cancels a running transfer before removing it, then runs the list
 * refresh command.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Extensions;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using static Bradatro.Business.Constants;


namespace Bradatro.Presentation.UploadProgress
{
	public class PendingUploadItemViewModel : ViewModelBase, IObserver<BackgroundTransferStatus>
	{
		private readonly IBackgroundTransferItemStatusObservable _source;
		private readonly System.Windows.Input.ICommand _refreshListCommand;

		private string _fullName;
		private string _fileName;

		public PendingUploadItemViewModel(
			IBackgroundTransferItemStatusObservable source,
			System.Windows.Input.ICommand refreshListCommand)
		{
			_source = source;
			_refreshListCommand = refreshListCommand;
		}



		protected override void OnInjected()
		{
			base.OnInjected();

			// Item must be set before subscribing, because the display properties and Remove all
			// read it.
			Item = _source.Item;
			_source
				.SubscribeOn(ThreadPoolScheduler)
				.Subscribe(this)
				.DisposeWith(Subscriptions);
		}

		public void OnNext(BackgroundTransferStatus value)
		{
			// The status reports a fraction, so 0.42 becomes 42.
			UploadPercentage = value.UploadPercentage * 100;
			IsWaiting = value.State == TransferState.Pending;
			IsInProgress = value.State == TransferState.Started;
			IsCancelled = false;
		}

		public void OnError(Exception error)
		{
			// Walks the exception and all of its inner exceptions, so a cancellation wrapped
			// inside other errors still counts as a cancel and not as a failure.
			var exceptions = error.Traverse(e => e.InnerException).OfType<CancelException>();
			var isCanceled = !exceptions.Empty();

			// A cancelled item gets no error text and has HasError false.
			if (!isCanceled)
			{
				SetErrorMessage(error);
			}

			IsWaiting = false;
			IsInProgress = false;
			HasError = !isCanceled;
			IsCancelled = isCanceled;
		}

		private void SetErrorMessage(Exception error)
		{
			var result = this.Services().ExceptionResponse.GetUserReadableErroMessage(error);
			// Falls back to a fixed message when no readable message is found for the exception.
			ErrorMessage = result == null ? "An error occured" : result.Message;
		}

		public void OnCompleted()
		{
			IsWaiting = false;
			IsInProgress = false;
			IsCancelled = false;
			HasCompleted = true;
		}

		public DateTime Date
		{
			// An item with no enqueued date shows the default DateTime converted to local time.
			get { return Item.EnqueuedDate.GetValueOrDefault().ToLocalTime(); }
		}

		public string FullName
		{
			get
			{
				// The full path comes from the item's extra data under the synchronization
				// full-path key, and FileName is built from it.
				return Lazy.Get(ref _fullName, () => Item.ExtraData.GetValueOrDefault("Synchronization.FullPath"));
			}
		}

		public string FileName
		{
			get
			{
				return Lazy.Get(ref _fileName, () => Path.GetFileName(FullName));
			}
		}

		public IBackgroundTransferItem Item { get; set; }

		public double UploadPercentage
		{
			get { return GetValue<double>("UploadPercentage"); }
			set { SetValue("UploadPercentage", value); }
		}

		public bool IsWaiting
		{
			get { return GetValue<bool>("IsWaiting"); }
			set { SetValue("IsWaiting", value); }
		}

		public string ErrorMessage
		{
			get { return GetValue<string>("ErrorMessage"); }
			set { SetValue("ErrorMessage", value); }
		}

		public bool IsInProgress
		{
			get { return GetValue<bool>("IsInProgress"); }
			set { SetValue("IsInProgress", value); }
		}

		public bool IsCancelled
		{
			get { return GetValue<bool>("IsCancelled"); }
			set { SetValue("IsCancelled", value); }
		}

		public bool HasCompleted
		{
			get { return GetValue<bool>("HasCompleted"); }
			set { SetValue("HasCompleted", value); }
		}

		public bool HasError
		{
			get { return GetValue<bool>("HasError"); }
			set { SetValue("HasError", value); }
		}

		public System.Windows.Input.ICommand Remove
		{
			get
			{
				return this.CommandProvider().GetAsync<Unit>(
					"Remove",
					builder => builder
								.Execute(_ => IsInProgress
											  ? Item.Cancel(ThreadPoolScheduler).SelectValue(__ => Item.Remove(ThreadPoolScheduler))
											  : Item.Remove(ThreadPoolScheduler)
								)
								.Callback(_refreshListCommand)
								.Error(_ => this.Services().Messaging.Show("Failed to remove item from pending requests", "Error", MessageBoxButton.OK)));
			}
		}
	}
}
