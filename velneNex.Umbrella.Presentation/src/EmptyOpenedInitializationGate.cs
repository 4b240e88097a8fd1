/*
 * Permanently Opened; the no-op handler is attached but the event is never raised.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;

	public class EmptyOpenedInitializationGate : IInitializationGate
	{
		public GateStatus Status { get { return GateStatus.Opened; } }

		public event EventHandler GateStatusChanged = (b, e) => { };
	}
}
