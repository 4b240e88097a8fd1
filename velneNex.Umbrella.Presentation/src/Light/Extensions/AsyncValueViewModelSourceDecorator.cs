/*
 * Combines an inner async value view model with a second async source into a view model of a
 * derived result type. Commands, errors, clearing and disposal go straight to the inner one. Each
 * time the inner state enters a waiting state, the next inner value is paired with the next value
 * of a freshly requested source and mapped by toResult. States are replayed through a subject, and
 * ValuePresent becomes Empty when the optional predicate finds the last result empty.
 */
namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	using System;
	using System.Reactive.Subjects;
	using System.Windows.Input;
	using velneNex.Umbrella.Extensions;
	using velneNex.Umbrella.Web.Query.Cache;
	using System.Reactive.Linq;

	[System.Diagnostics.DebuggerDisplay("AVVM Decorator '{Name}'")]
	public class AsyncValueViewModelSourceDecorator<TSource1, TSource2, TResult> : IAsyncValueViewModel<TResult>
	{
		private readonly string _name;

		private readonly IAsyncValueViewModel<TSource1> _innerAvvm;

		private readonly Func<IAsyncValue<TSource2>> _source;

		private readonly Func<TSource1, TSource2, TResult> _toResult;

		private readonly Func<TResult, bool> _emptyPredicate;

		private readonly ISubject<AsyncValueDataState> _state;

		/// <summary>
		/// Set only by the Value pipeline. Until a result arrives, TranslateState passes states
		/// through unchanged.
		/// </summary>
		private ValueContext _lastValue;

		private AsyncValueDataState _lastInnerState;

		public AsyncValueViewModelSourceDecorator(string name, IAsyncValueViewModel<TSource1> innerAvvm, Func<IAsyncValue<TSource2>> source, Func<TSource1, TSource2, TResult> toResult, Func<TResult, bool> emptyPredicate = null)
		{
			if (innerAvvm == null)
			{
				throw new ArgumentNullException("innerAvvm");
			}

			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			if (toResult == null)
			{
				throw new ArgumentNullException("toResult");
			}

			_name = name;
			_innerAvvm = innerAvvm;
			_source = source;
			_toResult = toResult;
			_emptyPredicate = emptyPredicate;
			// Replays the latest state to each new subscriber.
			_state = new ReplaySubject<AsyncValueDataState>(1);

			// The raw inner state is stored before translation so Value can translate it again
			// after a new result arrives.
			_innerAvvm
				.State
				.Do(state => _lastInnerState = state)
				.Select(this.TranslateState)
				.Subscribe(_state);
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public bool IsDisposed
		{
			get { return _innerAvvm.IsDisposed; }
		}

		public void Clear()
		{
			_innerAvvm.Clear();
		}

		public IObservable<AsyncValueDataState> State
		{
			get
			{
				return _state;
			}
		}

		public ICommand Fetch
		{
			get { return _innerAvvm.Fetch; }
		}

		public IObservable<ValueContext> Value
		{
			get
			{
				// Each subscriber gets its own pipeline, and _source() is called again on every
				// distinct transition into a waiting state. Only the first inner value and source
				// value pair after that transition is used.
				return _innerAvvm
					.State
					.DistinctUntilChanged()
					.Where(state => state.IsWaiting())
					.SelectMany(_ => _innerAvvm.Value
						.Zip(_source(), (l, r) => new ValueContext(_toResult((TSource1)l.Value, r), l.CachePolicy))
						.Take(1))
					.Do(x =>
					{
						_lastValue = x;
						// Re-emits the translated last inner state so the empty check sees the new
						// result. For example, with inner state ValuePresent and a predicate true
						// for the new result, State emits Empty.
						_state.OnNext(TranslateState(_lastInnerState));
					});
			}
		}

		public IObservable<Exception> Error
		{
			get { return _innerAvvm.Error; }
		}

		public void ViewInitialized()
		{
			_innerAvvm.ViewInitialized();
		}

		private AsyncValueDataState TranslateState(AsyncValueDataState state)
		{
			// The predicate is consulted only for ValuePresent and only once a result exists;
			// every other state passes unchanged.
			if (_emptyPredicate != null && state == AsyncValueDataState.ValuePresent && _lastValue != null)
			{
				return !_emptyPredicate((TResult)_lastValue.Value)
					? AsyncValueDataState.ValuePresent
					: AsyncValueDataState.Empty;
			}

			return state;
		}

		public void Dispose()
		{
			_innerAvvm.Dispose();
		}
	}
}
