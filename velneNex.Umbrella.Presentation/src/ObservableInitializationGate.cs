/*
 * A gate driven by a boolean stream: true opens it, false closes it, and an error or completion
 * destroys it. It starts at the given state, and every assignment raises GateStatusChanged, even
 * for a repeated value.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;
	using velneNex.Umbrella.Extensions;

	public class ObservableInitializationGate : IInitializationGate, IDisposable
	{
		private IDisposable subscription;

		private GateStatus _status;

		public ObservableInitializationGate(GateStatus initialState, IObservable<bool> source)
		{
			Status = initialState;
			// A source that emits during Subscribe sets the status before the constructor returns,
			// so no handler can see those changes.
			this.subscription = source
					.Subscribe(
						value => Status = value ? GateStatus.Opened : GateStatus.Closed,
						err => Status = GateStatus.Destroyed,
						() => Status = GateStatus.Destroyed);
		}

		public GateStatus Status
		{
			get
			{
				return _status;
			}
			private set
			{
				_status = value;
				GateStatusChanged.Raise(this, EventArgs.Empty);
			}
		}

		public event EventHandler GateStatusChanged;

		void IDisposable.Dispose()
		{
			// Stops the source subscription, then sets Destroyed, which raises the event once
			// more.
			this.subscription.Maybe(d => d.Dispose());
			this.subscription = null;
			Status = GateStatus.Destroyed;
		}
	}
}
