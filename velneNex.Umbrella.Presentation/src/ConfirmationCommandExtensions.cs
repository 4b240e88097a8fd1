/*
 * Wraps commands in confirmation decorators. Plain commands get ConfirmationCommandDecorator and
 * async commands get the async decorator, with prompt text either fixed or computed from the
 * command parameter.
 */
using System;
using System.Windows.Input;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Presentation.Commands;

namespace velneNex.Umbrella.Presentation
{
	public static class ConfirmationCommandExtensions
	{
		public static ICommand Confirmation(this ICommand command, Func<object, string> message, Func<object, string> title)
		{
			return new ConfirmationCommandDecorator(command, message, title);
		}

		internal static IAsyncCommand2 Confirmation(this IAsyncCommand2 command, Func<object, string> message, Func<object, string> title)
		{
			// The decorator's type constraint also requires INotifyPropertyChanged, which
			// IAsyncCommand2 must satisfy for this to compile.
			return new AsyncConfirmationCommandDecorator<IAsyncCommand2>(command, message, title);
		}

		public static ICommand Confirmation(this ICommand command, string message, string title)
		{
			// Fixed strings become functions that ignore the parameter, so both overload pairs
			// share one decorator.
			return new ConfirmationCommandDecorator(command, _ => message, _ => title);
		}

		public static IAsyncCommand2 Confirmation(this IAsyncCommand2 command, string message, string title)
		{
			return new AsyncConfirmationCommandDecorator<IAsyncCommand2>(command, _ => message, _ => title);
		}
	}
}
