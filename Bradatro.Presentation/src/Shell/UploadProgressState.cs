/*
 * Turns the background transfer counters into one upload status and a task count for display. The
 * constructor watches the queue and error counts, groups their changes into one-second batches on
 * the given scheduler and calls UpdateProgress once per non-empty batch. UpdateProgress reads the
 * current counters, picks the state and raises change notifications for State and TaskCount. After
 * a completed run, a one-minute timer held in the serial disposable moves the state to Idle.
 * Dispose ends both the counter subscription and that timer.
 */
using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using ApplicationFramework.Contracts.BackgroundTransfer;
using CommonServiceLocator;
using velneNex.Umbrella;
using velneNex.Umbrella.Binding;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using static Bradatro.Business.Constants;

namespace Bradatro.Presentation.Shell
{
	public sealed class UploadProgressState : Bindable, IDisposable
	{
		/// <summary>
		/// Shared by all instances; used only to record a failed counter subscription.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IBackgroundTransferStats _stats;
		private readonly IScheduler _scheduler;

		/// <summary>
		/// Holds at most one pending Completed-to-Idle timer; assigning a new disposable or null
		/// disposes the previous one.
		/// </summary>
		private SerialDisposable _timerSubscriptions = new SerialDisposable();
		private CompositeDisposable _subscriptions = new CompositeDisposable();

		private UploadProgressStateEnum _state;
		private UploadMode _uploadMode;

		private int _taskCount;

		public UploadProgressState(IBackgroundTransferStats stats, IScheduler scheduler)
		{
			_stats = stats;
			_scheduler = scheduler;

			// Sending the initial values makes the first one-second batch non-empty, so the state
			// is set once even if no counter ever changes; bursts of changes inside one second
			// cause a single update.
			var changeTimes = stats
				.ObservePropertiesWithInitialValue("InQueueCount", "ErrorCount")
				.Buffer(TimeSpan.FromMilliseconds(1000), _scheduler)
				.Where(batch => batch.Count > 0);

			var subscription = changeTimes
				.Do(_ => UpdateProgress())
				.Subscribe(
					_ => { },
					_ => _log.Error("UploadProgressState subscription failed"));

			subscription.DisposeWith(_subscriptions);
		}

		private void UpdateProgress()
		{
			// Any newer counter change cancels a pending return to Idle, so Idle is only reached
			// after a full minute without changes.
			if (_timerSubscriptions.Disposable != null)
			{
				_timerSubscriptions.Disposable = null;
			}

			// Errors take priority over queued work; with 2 errors and 5 queued items the state is
			// InError and TaskCount is 2.
			if (_stats.ErrorCount > 0)
			{
				_state = UploadProgressStateEnum.InError;
				_taskCount = _stats.ErrorCount;
			}
			else if (_stats.InQueueCount > 0)
			{
				// The upload mode decides which in-progress state applies; for any other mode the
				// previous state stays while TaskCount still follows the queue.
				if (UploadMode == UploadMode.Photos)
				{
					_state = UploadProgressStateEnum.InProgressFromAutoBackup;
				}
				else if (UploadMode == UploadMode.Videos)
				{
					_state = UploadProgressStateEnum.InProgressFromManualUpload;
				}

				_taskCount = _stats.InQueueCount;
			}
			else if (_stats.InQueueCount == 0 && _stats.CompletedCount > 0)
			{
				_state = UploadProgressStateEnum.Completed;
				_timerSubscriptions.Disposable = Observable.Timer(
					TimeSpan.FromSeconds(60),
					_scheduler)
					.Subscribe(_ =>
					               {
					               	// Raises only State, since TaskCount does not change here.
					               	_state = UploadProgressStateEnum.Idle;
					               	OnPropertyChanged("State");
					               }, _ => { });
			}
            else if (_stats.InQueueCount == 0)
            {
                _state = UploadProgressStateEnum.NoUploads;
            }


			OnPropertyChanged("State");
			OnPropertyChanged("TaskCount");
		}

		public int TaskCount
		{
			get { return _taskCount; }
		}

		public UploadProgressStateEnum State
		{
			get
			{
				return _state;
			}
			// Assigning State raises no change notification; only UpdateProgress and the idle
			// timer do.
			set
			{
				_state = value;
			}
		}

		public UploadMode UploadMode
		{
			get
			{
				return _uploadMode;
			}
			set
			{
				_uploadMode = value;
			}
		}

		public IBackgroundTransferStats Stats
		{
			get
			{
				return _stats;
			}
		}

		public void Dispose()
		{
			_subscriptions.SafeDispose();
			_timerSubscriptions.SafeDispose();

			// Clearing the fields after disposal makes any later use of them fail instead of
			// touching disposed objects.
			_subscriptions = null;
			_timerSubscriptions = null;
		}
	}
}
