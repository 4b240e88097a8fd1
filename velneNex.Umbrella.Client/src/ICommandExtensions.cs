/*
 * Turns a command's CanExecuteChanged event into an Rx stream of Unit, matching the raise signals
 * that the command builders accept. Subscribing attaches an event handler, and disposing the
 * subscription detaches it, so the event stays hooked only while someone is listening.
 */
namespace velneNex.Umbrella.Client
{
	using System;
	using System.Windows.Input;
	using System.Reactive;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;

	public static class ICommandExtensions
	{
		/// <summary>
		/// Observeses the of <see cref="ICommand.CanExecuteChanged"/> events
		/// </summary>
		/// <param name="command">The command.</param>
		public static IObservable<Unit> ObserveCanExecute(this ICommand command)
		{
			return Observable
				.FromEventPattern<EventHandler, EventArgs>(h => command.CanExecuteChanged += h, h => command.CanExecuteChanged -= h)
				.Select(_ => new Unit());
		}
	}
}
