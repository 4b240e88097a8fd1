/*
 * Fluent setters for IAsyncCommandBuilder2: each one writes to the builder and returns the same
 * instance, so calls can be chained before Build. The three CanExecute overloads each pick one
 * can-execute style and clear the other two, so the last one called wins. This matters because
 * AsyncCommandBuilder2.Build checks CanExecutePredicate before CanExecuteProperty. Dependencies
 * and decorators build up across calls, while every other setter overwrites its value.
 */
namespace velneNex.Umbrella.Client.Commands
{
	using System;
	using System.Windows.Input;
	using velneNex.Umbrella.Extensions;

	public static class AsyncCommandBuilderExtensions2
	{
		public static IAsyncCommandBuilder2<TParam, TResult> CanExecute<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, IObservable<bool> canExecute)
		{
			// The predicate must be cleared here because the builder starts with an always-true
			// predicate, and Build would otherwise pick that predicate and ignore this observable.
			builder.CanExecuteProperty = canExecute;
			builder.RaiseCanExecute = null;
			builder.CanExecutePredicate = null;
			return builder;
		}

		/// <summary>
		/// When both the signal and the predicate are set, Build picks the ReactiveCommand
		/// constructor that takes the signal, so the predicate is evaluated again each time the
		/// signal fires.
		/// </summary>
		public static IAsyncCommandBuilder2<TParam, TResult> CanExecute<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, IObservable<System.Reactive.Unit> raiseCanExecute, Func<TParam, bool> canExecute)
		{
			builder.RaiseCanExecute = raiseCanExecute;
			builder.CanExecutePredicate = canExecute;
			builder.CanExecuteProperty = null;
			return builder;
		}

		/// <summary>
		/// With no raise signal, Build uses the predicate-only ReactiveCommand constructor. Passing
		/// null leaves all three styles unset, and Build then throws InvalidOperationException.
		/// </summary>
		public static IAsyncCommandBuilder2<TParam, TResult> CanExecute<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, Func<TParam, bool> canExecute)
		{
			builder.CanExecutePredicate = canExecute;
			builder.RaiseCanExecute = null;
			builder.CanExecuteProperty = null;
			return builder;
		}

		public static IAsyncCommandBuilder2<TParam, TResult> Callback<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, Action<TResult> action)
		{
			builder.ExecuteMethod = action;
			return builder;
		}

		public static IAsyncCommandBuilder2<TParam, TResult> Error<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, Action<Exception> onError)
		{
			builder.ErrorMethod = onError;
			return builder;
		}

		/// <summary>
		/// Despite its name, this Callback overload does not set the result callback. It appends
		/// commands to Dependencies, which Build copies into an array for the command, and repeated
		/// calls accumulate.
		/// </summary>
		public static IAsyncCommandBuilder2<TParam, TResult> Callback<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, params ICommand[] dependency)
		{
			builder.Dependencies.AddRange(dependency);
			return builder;
		}

		/// <summary>
		/// At Build, the decorators are applied in the order they were added, each wrapping the
		/// result of the previous one; for example, adding A and then B gives B(A(command)).
		/// </summary>
		public static IAsyncCommandBuilder2<TParam, TResult> Decorator<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, params Func<IAsyncCommand2, IAsyncCommand2>[] decorators)
		{
			builder.Decorators.AddRange(decorators);
			return builder;
		}

		public static IAsyncCommandBuilder2<TParam, TResult> Execute<TParam, TResult>(this IAsyncCommandBuilder2<TParam, TResult> builder, Func<TParam, IAsyncValue<TResult>> source)
		{
			builder.Source = source;
			return builder;
		}
	}
}
