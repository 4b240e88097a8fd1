/*
 * The same fluent pattern for the synchronous ICommandBuilder2: each method changes the builder
 * and returns it. The CanExecute overloads are mutually exclusive, because each one nulls the
 * other two can-execute properties, so only the last one called takes effect. Dependencies and
 * decorators are appended, while the action and the error handler are replaced.
 */
namespace velneNex.Umbrella.Client.Commands
{
	using System;
	using System.Windows.Input;
	using velneNex.Umbrella.Extensions;

	public static class CommandBuilder2Extensions
	{
		public static ICommandBuilder2<TParam> CanExecute<TParam>(this ICommandBuilder2<TParam> builder, IObservable<bool> canExecute)
		{
			// Clearing the predicate and the raise signal means any earlier CanExecute call is
			// discarded in favour of this observable.
			builder.CanExecutePredicate = null;
			builder.RaiseCanExecute = null;
			builder.CanExecuteProperty = canExecute;
			return builder;
		}

		public static ICommandBuilder2<TParam> CanExecute<TParam>(this ICommandBuilder2<TParam> builder, IObservable<System.Reactive.Unit> raiseCondition, Func<TParam, bool> canExecute)
		{
			builder.RaiseCanExecute = raiseCondition;
			builder.CanExecutePredicate = canExecute;
			builder.CanExecuteProperty = null;
			return builder;
		}

		public static ICommandBuilder2<TParam> CanExecute<TParam>(this ICommandBuilder2<TParam> builder, Func<TParam, bool> canExecute)
		{
			builder.CanExecutePredicate = canExecute;
			builder.RaiseCanExecute = null;
			builder.CanExecuteProperty = null;
			return builder;
		}

		public static ICommandBuilder2<TParam> Execute<TParam>(this ICommandBuilder2<TParam> builder, Action<TParam> action)
		{
			builder.ExecuteMethod = action;
			return builder;
		}

		public static ICommandBuilder2<TParam> Error<TParam>(this ICommandBuilder2<TParam> builder, Action<Exception> onError)
		{
			builder.ErrorMethod = onError;
			return builder;
		}

		/// <summary>
		/// Unlike the Action overload above, this Execute overload appends commands to Dependencies
		/// and leaves ExecuteMethod untouched.
		/// </summary>
		public static ICommandBuilder2<TParam> Execute<TParam>(this ICommandBuilder2<TParam> builder, params ICommand[] commands)
		{
			builder.Dependencies.AddRange(commands);
			return builder;
		}

		/// <summary>
		/// These decorators wrap a plain ICommand, unlike the IAsyncCommand2 decorators of the
		/// async builder; each call adds to the list.
		/// </summary>
		public static ICommandBuilder2<TParam> Decorator<TParam>(this ICommandBuilder2<TParam> builder, params Func<ICommand, ICommand>[] decorators)
		{
			builder.Decorators.AddRange(decorators);
			return builder;
		}
	}
}
