/*
 * Wraps a command so each execution runs inside a query cache transaction built from a cache
 * policy, while CanExecute and its change event pass straight through to the wrapped command. The
 * async variant also forwards IsExecuting and PropertyChanged.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Windows.Input;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Web.Query.Cache;

namespace velneNex.Umbrella.Presentation.Query.Cache
{
	public class CacheTransactionCommandDecorator : ICommand
	{
		/// <summary>
		/// The decorated Command
		/// </summary>
		protected readonly ICommand _command;
		protected readonly velneNex.Umbrella.Web.Query.Cache.CachePolicy _policy;

		public CacheTransactionCommandDecorator(ICommand command, CachePolicy policy)
		{
			// Only the command is checked; a null policy is passed on to the transaction
			// unchanged.
			if (command == null) throw new ArgumentNullException("command");

			this._command = command;
			this._policy = policy;
		}

		public void Execute(object parameter)
		{
			// The using block disposes the transaction when Execute returns or throws.
			using (new QueryCacheTransaction(this._policy))
			{
				this._command.Execute(parameter);
			}
		}


		public bool CanExecute(object parameter)
		{
			// Policies can't change those values.
			return this._command.CanExecute(parameter);
		}

		public event EventHandler CanExecuteChanged
		{
			add { this._command.CanExecuteChanged += value; }
			remove { this._command.CanExecuteChanged -= value; }
		}
	}

	public class CacheTransactionAsyncCommandDecorator : CacheTransactionCommandDecorator, IAsyncCommand2
	{
		public CacheTransactionAsyncCommandDecorator(ICommand command, CachePolicy policy)
			: base(command, policy)
		{
		}

		public bool IsExecuting
		{
			// The wrapped command must implement IAsyncCommand2; the cast happens on every access,
			// not in the constructor.
			get { return ((IAsyncCommand2)this._command).IsExecuting; }
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			add { ((IAsyncCommand2)this._command).PropertyChanged += value; }
			remove { ((IAsyncCommand2)this._command).PropertyChanged -= value; }
		}
	}
}
