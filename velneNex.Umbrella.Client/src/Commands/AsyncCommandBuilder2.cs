namespace velneNex.Umbrella.Client.Commands
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Input;


	/// <summary>
	/// Collects the settings for one asynchronous command and turns them into a ReactiveCommand,
	/// then wraps it with the decorators in list order.
	/// </summary>
	public class AsyncCommandBuilder2<TParam, TResult> : IAsyncCommandBuilder2<TParam, TResult>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AsyncCommandBuilder2{TParam, TResult}"/> class.
		/// </summary>
		/// <param name="schedulers">The schedulers.</param>
		public AsyncCommandBuilder2(Concurrency.ISchedulers schedulers)
		{
			Schedulers = schedulers;
			CanExecuteProperty = null;
			RaiseCanExecute = null;
			// The default predicate allows every parameter, so a builder left untouched still
			// produces an always-enabled command.
			CanExecutePredicate = _ => true;
			Dependencies = new List<ICommand>();
			Decorators = new List<Func<IAsyncCommand2, IAsyncCommand2>>();
		}

		/// <summary>
		/// Used only when CanExecutePredicate is null; a predicate, when set, takes precedence in
		/// Build.
		/// </summary>
		public System.IObservable<bool> CanExecuteProperty { get; set; }

		/// <summary>
		/// Gets or sets the observable that raises a re-evaluation of the can execute predicate.
		/// </summary>
		public System.IObservable<System.Reactive.Unit> RaiseCanExecute { get; set; }

		/// <summary>
		/// Setting this to null without setting CanExecuteProperty makes Build throw
		/// InvalidOperationException.
		/// </summary>
		public Func<TParam, bool> CanExecutePredicate { get; set; }

		/// <summary>
		/// Gets or sets the on error.
		/// </summary>
		/// <value>The on error.</value>
		public Action<Exception> ErrorMethod { get; set; }

		/// <summary>
		/// Gets or sets the dependency.
		/// </summary>
		/// <value>The dependency.</value>
		public IList<ICommand> Dependencies { get; set; }

		/// <summary>
		/// Gets or sets the schedulers.
		/// </summary>
		/// <value>The schedulers.</value>
		public Concurrency.ISchedulers Schedulers { get; set; }

		/// <summary>
		/// Gets or sets the source.
		/// </summary>
		/// <value>The source.</value>
		public Func<TParam, IAsyncValue<TResult>> Source { get; set; }

		/// <summary>
		/// Gets or sets the execute.
		/// </summary>
		/// <value>The execute.</value>
		public Action<TResult> ExecuteMethod { get; set; }

		/// <summary>
		/// Applied in list order, each decorator receiving the result of the previous one, so the
		/// last one added is the outermost wrapper.
		/// </summary>
		public IList<Func<IAsyncCommand2, IAsyncCommand2>> Decorators { get; set; }

		/// <summary>
		/// Builds this instance.
		/// </summary>
		/// <returns>The newly created command.</returns>
		public IAsyncCommand2 Build()
		{
			// The error handler is checked first, so a builder missing several settings reports
			// this one.
			if(ErrorMethod == null)
			{
				throw new ArgumentNullException("OnError", "You cannot create command without error handler. For convenience compatibility, you can define CommandProvider2.DefaultErrorHandler.");
			}

			if(Dependencies == null)
			{
				throw new ArgumentNullException("Dependencies");
			}

			if(Decorators == null)
			{
				throw new ArgumentNullException("Decorators");
			}

			IAsyncCommand2 command;

			// Predicate wins over the observable property; RaiseCanExecute only selects which
			// predicate constructor is used.
			if (CanExecutePredicate != null)
			{
				command = RaiseCanExecute != null ? 
							new ReactiveCommand<TParam, TResult>(Schedulers, RaiseCanExecute, CanExecutePredicate, Source, ExecuteMethod, ErrorMethod, Dependencies.ToArray())
						  : new ReactiveCommand<TParam, TResult>(Schedulers, CanExecutePredicate, Source, ExecuteMethod, ErrorMethod, Dependencies.ToArray());
			}
			else if (CanExecuteProperty != null)
			{
				command = new ReactiveCommand<TParam, TResult>(Schedulers, CanExecuteProperty, Source, ExecuteMethod, ErrorMethod, Dependencies.ToArray());
			}
			else
			{
				throw new InvalidOperationException("Default CanExecute predicate was removed, but not replaced by another CanExecute methodology (CanExecuteProperty).");
			}

			// With an empty list Aggregate returns the undecorated command.
			return Decorators.Aggregate(command, (c, decorator) => decorator(c));
		}
	}
}
