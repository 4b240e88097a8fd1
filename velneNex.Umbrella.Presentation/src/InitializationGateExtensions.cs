/*
 * Turns a gate's change event into a status stream, tests its status, runs an action on the first
 * open, and wraps a boolean stream as a gate.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;
	using System.Reactive.Linq;

	public static class InitializationGateExtensions
	{
		public static IObservable<GateStatus> ToObservable(this IInitializationGate gate)
		{
			if (gate == null)
			{
				throw new ArgumentNullException("gate");
			}

			// Each event reads the sender's current status. StartWith holds the status read when
			// ToObservable is called, not when it is subscribed.
			var obs = Observable.FromEventPattern(h => gate.GateStatusChanged += h, h => gate.GateStatusChanged -= h)
				.Select(evt => ((IInitializationGate)evt.Sender).Status)
				.StartWith(gate.Status);
			// The stream completes as soon as Destroyed arrives, without emitting it, and repeated
			// equal statuses are dropped.
			return obs
				.TakeWhile(s => s != GateStatus.Destroyed)
				.DistinctUntilChanged();
		}

		public static bool IsClosed(this IInitializationGate gate)
		{
			return gate.Status == GateStatus.Closed;
		}

		public static bool IsDestroyed(this IInitializationGate gate)
		{
			return gate.Status == GateStatus.Destroyed;
		}

		public static bool IsOpened(this IInitializationGate gate)
		{
			// Destroyed also counts as opened here, since only Closed returns false.
			return gate.Status != GateStatus.Closed;
		}

		public static IDisposable OnOpened(this IInitializationGate gate, Action action)
		{
			// The action runs at most once, immediately if the gate is already Opened, and never
			// if the gate is Destroyed first.
			return gate.ToObservable()
				.Where(s => s == GateStatus.Opened)
				.Take(1)
				.Subscribe(_ => action());
		}

		public static IInitializationGate ToGate(this IObservable<bool> source, GateStatus initialState)
		{
			return new ObservableInitializationGate(initialState, source);
		}
	}
}
