/*
 * Merges several gates into one status: Closed while any member is Closed, Destroyed once every
 * member is Destroyed, and Opened otherwise. Build returns an always-open gate when nothing
 * remains after Trim, and returns the single gate itself when one remains. Each member's status
 * stream triggers a recompute, and the merged status raises GateStatusChanged only when it
 * actually changes.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;
	using System.Linq;
	using velneNex.Umbrella.Extensions;
	using System.Reactive.Disposables;

	public class CompositeInitializationGate : IInitializationGate
	{
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

		private readonly IInitializationGate[] _gates;

		private GateStatus _status;

		public static IInitializationGate Build(params IInitializationGate[] gates)
		{
			var validGates = gates.Trim().ToArray();

			if (validGates.Length == 0)
			{
				return new EmptyOpenedInitializationGate();
			}

			return validGates.Length == 1 ? validGates[0] : new CompositeInitializationGate(validGates);
		}

		private CompositeInitializationGate(IInitializationGate[] gates)
		{
			_gates = gates;
			_gates.ForEach(g =>
				{
					// Refresh runs on each member status change and also on completion.
					// ToObservable completes when the member becomes Destroyed.
					g.ToObservable()
						.Subscribe(_ => this.Refresh(), this.Refresh)
						.DisposeWith(_subscriptions);
				});
			this.Refresh();
		}

		private void Refresh()
		{
			var count = 0;

			foreach (var g in _gates)
			{
				// A Closed member wins at once, so members Destroyed, Closed, Opened give Closed.
				if (g.IsClosed())
				{
					Status = GateStatus.Closed;
					return;
				}

				if (g.IsDestroyed())
				{
					count++;
				}
			}

			// With members Destroyed and Opened the count is 1 of 2, so the result is Opened.
			Status = count == _gates.Length ? GateStatus.Destroyed : GateStatus.Opened;
		}

		public GateStatus Status
		{
			get { return _status; }
			private set
			{
				if (value != _status)
				{
					_status = value;
					this.GateStatusChanged.Raise(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler GateStatusChanged;

		public void Dispose()
		{
			_subscriptions.Dispose();
		}
	}
}
