using System;
using System.Reactive.Linq;
using System.Windows.Input;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
  /// <summary>
  /// Adapts an IAsyncValueViewModel of a certain type A to an IAsyncValueViewModel of a certain type B.
  /// </summary>
  /// <typeparam name="TSource">The source type.</typeparam>
  /// <typeparam name="TResult">The parent type, or at least a type that is evaluate from the source type.</typeparam>
  [System.Diagnostics.DebuggerDisplay("AVVM Adapter '{Name}'")]
  public class AsyncValueViewModelAdapter<TSource, TResult> : IAsyncValueViewModel<TResult>
  {
    /// <summary>
    /// Initializes a new instance of the AsyncValueViewModelAdapter class.
    /// </summary>
    /// <param name="name">The component name, for debugging purposes.</param>
    /// <param name="inner">The source IAsyncValueViewModel.</param>
    /// <param name="to">The function that returns a value of the result type given a value of the source view model.</param>
    /// <param name="isEmpty">The optional predicate thatverifies whether the converted value is the empty value.</param>
    public AsyncValueViewModelAdapter(string name, IAsyncValueViewModel<TSource> inner, Func<TSource, TResult> to, Func<TResult, bool> isEmpty = null)
    {
      Name = name;
      Inner = inner;
      To = to;
      IsEmpty = isEmpty;
    }

    /// <summary>
    /// Gets the source IAsyncValueViewModel.
    /// </summary>
    public IAsyncValueViewModel<TSource> Inner
    {
      get; 
      private set;
    }

    /// <summary>
    /// Gets the function that returns a value of the result type given a value of the source view model.
    /// </summary>
    public Func<TSource, TResult> To
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the optional predicate thatverifies whether the converted value is the empty value.
    /// </summary>
    public Func<TResult, bool> IsEmpty
    {
      get; 
      private set;
    }

    /// <summary>
    /// Last converted value, updated only while someone subscribes to Value; TranslateState reads
    /// it.
    /// </summary>
    public TResult PreviousValue { get; private set; }

    /// <summary>
    /// Gets the component name, for debugging purposes.
    /// </summary>
    public string Name
    {
      get;
      private set;
    }

    ///<summary>
    /// Indicates if the component is disposed.
    ///</summary>
    public bool IsDisposed
    {
      get { return Inner.IsDisposed; }
    }

    public void Clear()
    {
      Inner.Clear();
    }

    /// <summary>
    /// Gets an observable stream of the view model state.
    /// </summary>
    public IObservable<AsyncValueDataState> State
    {
      get { return Inner.State.Select(s => TranslateState(s)); }
    }

    /// <summary>
    /// Gets an ICommand allowing the actual fetching of the value.
    /// </summary>
    public ICommand Fetch
    {
      get { return Inner.Fetch; }
    }

    /// <summary>
    /// Gets an observable stream of values to be displayed.
    /// </summary>
    public IObservable<ValueContext> Value
    {
      // A new projection is built on each read; the cast assumes every inner value is a TSource or
      // null.
      get { return Inner.Value.Select(v => new ValueContext(To((TSource) v.Value), v.CachePolicy)).Do(x => PreviousValue = (TResult)x.Value); }
    }

    /// <summary>
    /// Gets an observable stream of errors.
    /// </summary>
    public IObservable<Exception> Error
    {
      get { return Inner.Error; }
    }

    ///<summary>
    /// Indicates that the associate view is completely visible.
    ///</summary>
    public void ViewInitialized()
    {
      Inner.ViewInitialized();
    }

    /// <summary>
    /// A ValuePresent state turns into Empty when the last converted value matches IsEmpty, which
    /// depends on the order in which Value and State are delivered.
    /// </summary>
    private AsyncValueDataState TranslateState(AsyncValueDataState state)
    {
      if (IsEmpty != null && state == AsyncValueDataState.ValuePresent)
        return IsEmpty(PreviousValue) ? AsyncValueDataState.Empty : AsyncValueDataState.ValuePresent;
      else
        return state;
    }

    ///<summary>
    ///Disposes this object.
    ///</summary>
    public void Dispose()
    {
      Inner.Dispose();
    }
  }
}
