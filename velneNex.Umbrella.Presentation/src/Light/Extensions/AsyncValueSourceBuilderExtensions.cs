/*
 * These are fluent configuration steps for IAsyncValueViewModelBuilder, used inside the vmFactory
 * callbacks of AsyncValueViewModelProvider. Each method writes one or more builder properties and
 * returns the same builder, so calls chain, and ToSource reads the final values. Methods that
 * write the same property override each other in call order: AutoFetch and ManualRefresh share
 * AutoFetchDelay, StartFromCache and NoCache share StartFromCache, and Execute and DependentSource
 * share AsyncValueFactory. The Gate methods append to InitGates, which already holds the
 * provider's own gates when the callback runs.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Web.Query;
using velneNex.Umbrella.Web.Query.Cache;
using velneNex.Umbrella.Presentation.Light.Annotations;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	public static class AsyncValueSourceBuilderExtensions
	{
		/// <summary>
		/// Allows the specification of a predicate which will determine if the stream has
		/// already produced an empty set of values. If this statement is true, no further
		/// asynchronous calls will happen within the view-model.	
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="builder"></param>
		/// <param name="predicate"></param>
		/// <returns></returns>
		public static IAsyncValueViewModelBuilder<TSource, TResult> IsEmptySelector<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder,
			[NotNull] Func<TResult, bool> predicate)
		where TSource : class
		{
			builder.EmptyPredicate = predicate;
			return builder;
		}

		/// <summary>
		/// Provides an empty predicate based on the result being enumerable.
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="builder"></param>
		/// <returns></returns>
		public static IAsyncValueViewModelBuilder<TSource, TResult> IsEmptyFromEnumerable<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder)
		where TSource : class
		where TResult : IEnumerable
		{
			// Cast<object>().Any() stops at the first element, so a large sequence is not walked.
			// For example, an empty list gives true, a list of one item gives false, and null
			// gives true without enumerating.
			builder.EmptyPredicate = x => x == null || !x.Cast<object>().Any();
			return builder;
		}

		/// <summary>
		/// The true flag makes any call a compile error. The body would set the same parameterless
		/// factory as Execute.
		/// </summary>
		[Obsolete("User .Execute()", true)]
		public static IAsyncValueViewModelBuilder<TSource, TResult> Source<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder, [NotNull] Func<IAsyncValue<TSource>> sourceFactory) where TSource : class
		{
			builder.AsyncValueFactory = _ => sourceFactory();
			return builder;
		}

        public static IAsyncValueViewModelBuilder<TSource, TResult> DependentSource<TSource, TResult, TParam>(
            [NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder, IAsyncValueViewModel<TParam> dependency, [NotNull] Func<TParam, IAsyncValue<TSource>> sourceFactory)
            where TSource : class
        {
            // ToSource hands the dependency to the view model. The factory's object argument is
            // cast to TParam, so a value of another type throws InvalidCastException when the
            // factory runs.
            builder.Dependency = dependency;
            builder.AsyncValueFactory = o => sourceFactory((TParam)o);
            return builder;
        }


		/// <summary>
		/// Defines the Async Value query which will be initialized by the view model.
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="builder"></param>
		/// <param name="source"></param>
		/// <returns></returns>
		public static IAsyncValueViewModelBuilder<TSource, TResult> Execute<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder, [NotNull] Func<IAsyncValue<TSource>> source) where TSource : class
		{
			// The factory's argument is ignored. Dependency is not cleared, so one set earlier by
			// DependentSource still reaches the view model.
			builder.AsyncValueFactory = _ => source();
			return builder;
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> RefreshCachePolicy<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder, CachePolicy policy) where TSource : class
		{
			// This overrides the Builder default of CachePolicy.OnlyOnNull.
			builder.RefreshCachePolicy = policy;
			return builder;
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> ShowErrorWhenValuePresent<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder) where TSource : class
		{
			builder.ShowErrorWhenValuePresent = true;
			return builder;
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> StartingData<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder,
			[NotNull] Func<TSource> startingDataSelector,
			bool isFinal = false) where TSource : class
		{
			// The selector is stored, not called. isFinal is kept alongside it, and both are
			// handed to the view model in ToSource.
			builder.StartingDataSelector = startingDataSelector;
			builder.StartingDataIsFinal = isFinal;
			return builder;
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> AutoFetch<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder, [NotNull] TimeSpan delay) where TSource : class
		{
			// This replaces the delay seeded from DefaultAutoFetch, which is 175 ms unless
			// changed. ManualRefresh writes null into the same property, so whichever call comes
			// later wins.
			builder.AutoFetchDelay = delay;
			return builder;
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> ManualRefresh<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder) where TSource : class
		{
			builder.AutoFetchDelay = null;
			return builder;
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> Select<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder, [NotNull] Func<TSource, TResult> toResult) where TSource : class
		{
			// Under the provider's single-type Get<T>, this is overwritten with an identity
			// mapping after the callback. It therefore only takes effect with Get<TSource,
			// TResult>, where ToSource throws if it was never set.
			builder.ToResult = toResult;
			return builder;
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> Gate<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder, [NotNull] IInitializationGate gate) where TSource : class
		{
			// Gates accumulate, and ToSource combines every entry through
			// CompositeInitializationGate.Build.
			builder.InitGates.Add(gate);
			return builder;
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> Gate<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder,
			GateStatus initalState, [NotNull] IObservable<bool> source) where TSource : class
		{
			// ToGate turns the bool stream into a gate using initalState, and the result is
			// appended like any other gate.
			builder.InitGates.Add(source.ToGate(initalState));
			return builder;
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> NoGate<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder) where TSource : class
		{
			// This also removes the loading gate and the provider Gate, which were added before
			// the callback ran. The view model then receives only gates added after this call.
			builder.InitGates.Clear();
			return builder;
		}

		/// <summary>
		/// Try and pull data from the cache when initializing the view-model
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="builder"></param>
		/// <returns></returns>
		public static IAsyncValueViewModelBuilder<TSource, TResult> StartFromCache<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder) where TSource : class
		{
			builder.StartFromCache = true;
			return builder;
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> NoCache<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder) where TSource : class
		{
			builder.StartFromCache = false;
			return builder;
		}

		/// <summary>
		/// Uses the provider's default maximum age.
		/// </summary>
		public static IAsyncValueViewModelBuilder<TSource, TResult> CacheOnlyMaxAge<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder) where TSource : class
		{
			// Reads DefaultCacheOnlyMaxAge at call time, which is seven days unless changed.
			return builder.CacheOnlyMaxAge(AsyncValueViewModelProvider.DefaultCacheOnlyMaxAge);
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> CacheOnlyMaxAge<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder, TimeSpan? maxAge) where TSource : class
		{
			builder.CacheOnlyMaxAge = maxAge;
			return builder;
		}
		
		/// <summary>
		/// Enables auto refreshing on single change
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="builder"></param>
		/// <param name="delay"></param>
		/// <returns></returns>
		public static IAsyncValueViewModelBuilder<TSource, TResult> AutoRefresh<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder, TimeSpan? delay) where TSource : class
		{
			builder.AutoRefreshDelay = delay;
			return builder;
		}

		/// <summary>
		/// Uses the provider's default delay.
		/// </summary>
		public static IAsyncValueViewModelBuilder<TSource, TResult> AutoRefresh<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder) where TSource : class
		{
			// Reads DefaultAutoRefresh at call time, which is one second unless changed.
			return builder.AutoRefresh(AsyncValueViewModelProvider.DefaultAutoRefresh);
		}

		public static IAsyncValueViewModelBuilder<TSource, TResult> RefreshTrigger<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder, 
			[NotNull] Func<IObservable<System.Reactive.Unit>> source)
			where TSource : class
		{
			// For each View notification with a non-null view, this calls source() and buffers its
			// signals in windows that open at Unloaded and close at the next Loaded. Signals
			// arriving while the view is loaded fall outside every window and are dropped. Empty
			// windows are filtered out, and each non-empty window becomes one Unit. For example,
			// three signals while unloaded produce a single refresh when the view loads again.
			builder.RefreshTrigger = 
				builder.Owner.ObservePropertyWithInitialValue("View")
					.Where(_ => builder.Owner.View != null)
					.Select(_ => builder.Owner.View)
					.SelectMany(view => source()
						.Buffer(
							view.Unloaded, _ => view.Loaded
						)
					).Where(
						b => b.Count != 0
					).SelectUnit();

			return builder;
		}

		[Obsolete("Sequential Loading feature is to be replaced by a more efficiently integrated feature.", false)]
		public static IAsyncValueViewModelBuilder<TSource, TResult> SequentialLoadingWeight<TSource, TResult>(
			[NotNull] this IAsyncValueViewModelBuilder<TSource, TResult> builder, ushort? weight)
		where TSource : class
		{
			// The false flag makes this a compiler warning only. The weight is passed to the owner
			// when sequential loading is active.
			builder.SequentialLoadingWeight = weight;
			return builder;
		}
    }
}
