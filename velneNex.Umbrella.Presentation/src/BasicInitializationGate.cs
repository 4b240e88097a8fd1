/*
 * Open and Close set the status directly, and Destroy or Dispose sets Destroyed, after which Open
 * and Close throw. Every assignment raises GateStatusChanged, even when the status does not
 * change.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;
	using velneNex.Umbrella.Extensions;

	public class BasicInitializationGate : IInitializationGate, IDisposable
	{
		private GateStatus _status;

		public GateStatus Status
		{
			get { return _status; }
			private set
			{
				_status = value;
				GateStatusChanged.Raise(this, EventArgs.Empty);
			}
		}

		public event EventHandler GateStatusChanged;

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
		}

		/// <summary>
		/// Destroy can be called any number of times, and each call raises the event again.
		/// </summary>
		public void Destroy()
		{
			Status = GateStatus.Destroyed;
		}

		void IDisposable.Dispose()
		{
			Destroy();
		}
	}
}
