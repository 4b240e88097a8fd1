/*
 * Declares a builder whose settable properties collect the inputs for an async value view model,
 * and whose ToSource method returns an IAsyncValueViewModel<TResult> built from those inputs.
 */
using System;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Web;
using velneNex.Umbrella.Web.Query;
using velneNex.Umbrella.Web.Query.Cache;
using CommonServiceLocator;
using System.Collections.Generic;
using System.Reactive;
using Microsoft.Practices.Composite.Presentation.Commands;
using velneNex.Umbrella.Presentation.Light.Extensions;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
    public interface IAsyncValueViewModelBuilder<TSource, TResult> where TSource : class
    {
        IAsyncValueViewModel Dependency { get; set; }
        ISchedulers Schedulers { get; set; }
        /// <summary>
        /// Takes an object argument and returns the IAsyncValue&lt;TSource&gt; to load, while
        /// ToResult converts each TSource into TResult, the value type of the view model that
        /// ToSource returns.
        /// </summary>
        Func<object, IAsyncValue<TSource>> AsyncValueFactory { get; set; }
        Func<TResult, bool> EmptyPredicate { get; set; }
        Func<TSource> StartingDataSelector { get; set; }
        bool StartingDataIsFinal { get; set; }
        TimeSpan? AutoFetchDelay { get; set; }
        Func<TSource, TResult> ToResult { get; set; }
        bool StartFromCache { get; set; }
        TimeSpan? CacheOnlyMaxAge { get; set; }
        CachePolicy RefreshCachePolicy { get; set; }
        bool ShowErrorWhenValuePresent { get; set; }
        IObservable<Unit> RefreshTrigger { get; set; }
        ViewModelBase Owner { get; set; }
        /// <summary>
        /// This property has only a getter, so callers add gates to the returned collection instead
        /// of replacing it.
        /// </summary>
        ICollection<IInitializationGate> InitGates { get; }
        string Name { get; set;}
        TimeSpan? AutoRefreshDelay { get; set; }
        ushort? SequentialLoadingWeight { get; set; }
        IAsyncValueViewModel<TResult> ToSource();
    }
  
}
