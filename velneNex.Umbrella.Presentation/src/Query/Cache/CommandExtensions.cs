/*
 * Command helpers: a stream that emits a Unit for every CanExecuteChanged, attaching on subscribe
 * and detaching on dispose, and a Cache method that always wraps with the non-async cache
 * decorator, so the result doesn't expose IsExecuting.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using velneNex.Umbrella.Web.Query.Cache;

namespace velneNex.Umbrella.Presentation.Query.Cache
{
	public static class CommandExtensions
	{
		public static IObservable<Unit> ObserveCanExecute(this ICommand command)
		{
			// No big need for a custom scheduler as we don't work on the data.
			return from _ in Observable.FromEventPattern(h => command.CanExecuteChanged += h, h => command.CanExecuteChanged -= h)
			       select unit;
		}

		public static ICommand Cache(this ICommand command, CachePolicy policy)
		{
			return new CacheTransactionCommandDecorator(command, policy);
		}

		private static readonly Unit unit = new Unit();
	}
}
