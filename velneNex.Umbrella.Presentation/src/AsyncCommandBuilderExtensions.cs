/*
 * Extends async command builders with confirmation steps. Each overload adds a decorator that
 * wraps the built command in an OK/Cancel prompt, with fixed text or text computed from the
 * parameter.
 */
using System;
using System.Linq.Expressions;
using velneNex.Umbrella.Client.Commands;

namespace velneNex.Umbrella.Presentation
{
	public static class AsyncCommandBuilderExtensions
	{
		public static IAsyncCommandBuilder2<TParam, TResult> Confirmation<TParam, TResult>(
			this IAsyncCommandBuilder2<TParam, TResult> builder,
			string confirmationMessage, string confirmationTitle)
		{
			builder.Decorators.Add(command => command.Confirmation(confirmationMessage, confirmationTitle));
			return builder;
		}

		public static IAsyncCommandBuilder2<TParam, TResult> Confirmation<TParam, TResult>(
			this IAsyncCommandBuilder2<TParam, TResult> builder,
			Func<TParam, string> confirmationMessage, Func<TParam, string> confirmationTitle)
		{
			// The decorator receives an untyped parameter, so it is cast to TParam before the
			// caller's functions run; a parameter that isn't a TParam fails when the prompt is
			// built.
			builder.Decorators.Add(command => command.Confirmation(obj => confirmationMessage((TParam)obj), obj => confirmationTitle((TParam)obj)));
			return builder;
		}
	}
}
