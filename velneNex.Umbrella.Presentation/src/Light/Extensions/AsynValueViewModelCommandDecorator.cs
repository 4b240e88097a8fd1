/*
 * Wraps a command so its availability and execution also see the latest value from an async value
 * view model. It forwards CanExecuteChanged from the inner command and caches each value the view
 * model emits. It passes the parameter and the cached value to optional extra checks and actions,
 * which run before the inner command.
 */
namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	using System;
	using System.Reactive.Disposables;
	using System.Windows.Input;
	using velneNex.Umbrella.Client;
	using velneNex.Umbrella.Extensions;
	using System.Reactive.Linq;

	public class AsynValueViewModelCommandDecorator<TParam, TResult> : ICommand, IDisposable
	{
		private readonly ICommand innerComand;

		private readonly Func<TParam, TResult, bool> canExecute;

		private readonly Action<TParam, TResult> execute;

		private CompositeDisposable disposables = new CompositeDisposable();

		/// <summary>
		/// Holds default(TResult) until the view model emits. A new value does not raise
		/// CanExecuteChanged.
		/// </summary>
		private TResult lastValue;

		public AsynValueViewModelCommandDecorator(ICommand innerComand, IAsyncValueViewModel<TResult> avvm, Func<TParam, TResult, bool> canExecute, Action<TParam, TResult> execute)
		{
			if (innerComand == null)
			{
				throw new ArgumentNullException("innerComand");
			}

			if (avvm == null)
			{
				throw new ArgumentNullException("avvm");
			}

			this.innerComand = innerComand;
			this.canExecute = canExecute;
			this.execute = execute;

			this.innerComand
				.ObserveCanExecute()
				.Subscribe(args => this.CanExecuteChanged.Raise(this, new EventArgs()))
				.DisposeWith(disposables);

			// The cast requires each context's value to be a TResult.
			avvm.Value
				.Subscribe(value => this.lastValue = (TResult)value.Value)
				.DisposeWith(disposables);
		}

		public bool CanExecute(object parameter)
		{
			var result = true;

			if (this.canExecute != null)
			{
				result = this.canExecute((TParam)parameter, this.lastValue);
			}

			// Both checks must pass, and a null canExecute counts as true. The parameter is cast
			// to TParam only when canExecute is set.
			return result && this.innerComand.CanExecute(parameter);
		}

		public void Execute(object parameter)
		{
			if (this.execute != null)
			{
				this.execute((TParam)parameter, this.lastValue);
			}

			// The extra action runs first, then the inner command. Neither step consults
			// CanExecute here.
			this.innerComand.Execute(parameter);
		}

		public event EventHandler CanExecuteChanged;

		public void Dispose()
		{
			this.disposables.Maybe(d => d.Dispose());
			this.disposables = null;
		}

		/// <summary>
		/// The finalizer goes through the same Dispose as an explicit call.
		/// </summary>
		~AsynValueViewModelCommandDecorator()
		{
			this.Dispose();
		}
	}
}
