/*
 * Helpers for calling ICommand with a null parameter, and an adapter that exposes a command's
 * can-execute state as a bool dependency. The adapter turns each CanExecuteChanged event into a
 * PropertyChanged for "Value". Value calls CanExecute(null) again on every read, with no caching.
 */
namespace velneNex.Umbrella.Client.Commands
{
	using System;
	using System.ComponentModel;
	using System.Reactive;
	using System.Windows.Input;
	using velneNex.Umbrella.Extensions;

	public static class CommandExtensions
	{
		private class CommandDependencyDecorator : Dependencies.IDependency<bool>, Dependencies.IDependency, INotifyPropertyChanged, IInvalidatable
		{
			private readonly ICommand command;

			public CommandDependencyDecorator(ICommand command)
			{
				this.command = command;

				command.CanExecuteChanged += (snd, evt) =>
				{
					// PropertyChanged is copied to a local first, so an unsubscribe between the
					// null check and the call cannot lead to invoking null.
					var handler = PropertyChanged;
					if (handler != null)
					{
						handler(this, new PropertyChangedEventArgs("Value"));
					}
				};
			}

			public event PropertyChangedEventHandler PropertyChanged;
			
			public void Invalidate()
			{
				throw new NotSupportedException();
			}

			public bool Value
			{
				get { return command.CanExecute(); }
			}
		}

		public static bool CanExecute(this ICommand command)
		{
			return command.CanExecute(null);
		}

		public static void Execute(this ICommand command)
		{
			try
			{
				command.Execute(null);
			}
			catch(Exception e)
			{
				// The exception is written to debug output with the command's ToString, then
				// rethrown with throw; so the original stack trace is kept.
				e.WriteToDebug("Exception during execution of " + command);
				throw;
			}
		}

		public static Dependencies.IDependency<bool> AsDependency(this ICommand command)
		{
			if (command == null) throw new ArgumentNullException("command");
			
			return new CommandDependencyDecorator(command);
		}
	}
}
