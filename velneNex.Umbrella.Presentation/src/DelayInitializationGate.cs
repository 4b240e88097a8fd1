/*
 * Opens itself after a fixed delay on the given scheduler. When autoOpen is set and the gate
 * starts Closed, the constructor schedules an open. With IsAutoReopenEnabled, each Close schedules
 * another open. A scheduled open does nothing once the gate is Destroyed, and every status
 * assignment raises the event.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;
	using velneNex.Umbrella.Extensions;
	using System.Reactive.Concurrency;

	public class DelayInitializationGate : IInitializationGate
	{
		private readonly IScheduler scheduler;

		private readonly TimeSpan delay;

		private GateStatus _status;

		public bool IsAutoReopenEnabled { get; set; }

		public GateStatus Status
		{
			get { return _status; }
			private set
			{
				_status = value;
				GateStatusChanged.Raise(this, EventArgs.Empty);
			}
		}

		public DelayInitializationGate(IScheduler scheduler, TimeSpan delay, GateStatus startStatus, bool autoOpen = true)
		{
			this.scheduler = scheduler;
			this.delay = delay;
			Status = startStatus;

			// IsOpened is true for every status but Closed, so only a Closed start schedules an
			// open; a Destroyed start does not.
			if (autoOpen && !this.IsOpened())
			{
				// The scheduled open is never cancelled; a Destroy before it fires makes it
				// do nothing.
				scheduler.Schedule(delay, OpenUnlessDestroyed);
			}
		}

		public void Open()
		{
			if (Status == GateStatus.Destroyed)
			{
				throw new InvalidOperationException("Gate destroyed.");
			}

			Status = GateStatus.Opened;
		}

		public void Close()
		{
			if (Status == GateStatus.Destroyed)
			{
				throw new InvalidOperationException("Gate destroyed.");
			}

			Status = GateStatus.Closed;
			// Each Close schedules its own open, so two Closes within one delay give two opens,
			// and the earlier one can reopen the gate before the later delay has passed.
			if (IsAutoReopenEnabled)
			{
				scheduler.Schedule(delay, OpenUnlessDestroyed);
			}
		}

		public void Destroy()
		{
			Status = GateStatus.Destroyed;
		}

		private void OpenUnlessDestroyed()
		{
			if (Status != GateStatus.Destroyed)
			{
				Open();
			}
		}

		public event EventHandler GateStatusChanged;
	}
}
