/*
 * Hands out named observable view models for one owning view model, creating each one once and
 * caching it. AsyncValueViewModelExtension lazily attaches a provider to a view model and
 * announces each new provider. Get runs a caller's configuration over a fresh Builder, which
 * doubles as the creation parameters, and builds the view model. It then caches the view model by
 * name and announces it on a subject that completes when the owner's subscriptions are disposed.
 * Disposing the provider disposes every cached view model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using velneNex.Umbrella;
using velneNex.Umbrella.Binding;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using ApplicationFramework.Presentation.OVM.Behaviors;
using System.Reflection;

namespace ApplicationFramework.Presentation.OVM
{
    public static class AsyncValueViewModelExtension
    {
        /// <summary>
        /// Static and shared by every view model. Because a plain Subject does not replay,
        /// subscribers see only providers built after they subscribe.
        /// </summary>
        private static Subject<ObservableViewModelProvider> _createdProviders = new Subject<ObservableViewModelProvider>();

        public static IObservable<ObservableViewModelProvider> CreatedProviders
        {
            get { return _createdProviders; }
        }
        
        public static ObservableViewModelProvider ObservableViewModelProvider(this ViewModelBase viewModel)
        {
            return ((IViewModelExtensionProvider)viewModel).FindOrCreateExtension(() => BuildProvider(viewModel));
        }

        private static ObservableViewModelProvider BuildProvider(ViewModelBase viewModel)
        {
            var provider = new ObservableViewModelProvider(viewModel, viewModel.ServiceLocator.GetInstance<ISchedulers>());
            // Ties the provider's lifetime to the view model, so its cached view models are
            // disposed with it.
            provider.DisposeWith(viewModel.Subscriptions);

            _createdProviders.OnNext(provider);
            return provider;
        }
        
    }

    public class ObservableViewModelProvider : IViewModelExtension
    {
        private readonly Dictionary<string, IObservableViewModel> _cache = new Dictionary<string, IObservableViewModel>();

        private ViewModelBase _owner;
        private ISchedulers _schedulers;

        private Subject<IObservableViewModel> _registeredViewModels = new Subject<IObservableViewModel>();

        public ObservableViewModelProvider(ViewModelBase owner, ISchedulers schedulers)
        {
            _owner = owner;
            _schedulers = schedulers;

            // Completion of the registration stream is driven by the owner's disposal, not by this
            // provider's Dispose.
            owner.Subscriptions.Add(Actions.ToDisposable(() =>
            {
                _registeredViewModels.OnCompleted();
            }));
        }

        /// <summary>
        /// The name is the cache key. vmFactory runs only on the first request for a name, and
        /// later calls return the cached instance and ignore their factory. Reusing a name with a
        /// different TValue fails at the cast in FindOrCreate.
        /// </summary>
        public IObservableViewModel<TValue> Get<TValue>(string name, Func<IObservableViewModelBuilder<TValue>, IObservableViewModelBuilder<TValue>> vmFactory)
        {
            return FindOrCreate(name, () =>
            {
                IObservableViewModelBuilder<TValue> builder = new Builder<TValue>(_owner, _schedulers);

                builder = vmFactory(builder);
                // The name is set after vmFactory runs, so the factory cannot override it.
                builder.Name = name;
                
                var vm = builder.ToViewModel();

                // This is raised inside the cache lock, so registration observers run while the
                // lock is held.
                _registeredViewModels.OnNext(vm);

                return vm;
            });
        }

        private IObservableViewModel<TValue> FindOrCreate<TValue>(string name, Func<IObservableViewModel<TValue>> factory)
        {
            lock (_cache)
            {
                return (IObservableViewModel<TValue>)_cache.FindOrCreate(name, () => factory());
            }
        }

        [Conditional("DEBUG")]
        private void IsValidProperty(string propertyName)
        {
            if(System.Diagnostics.Debugger.IsAttached)
            {
                var calls = new StackTrace().GetFrames()
                                            .Skip(2)
                                            .Select(frame => new { frame,method = frame.GetMethod() as MethodInfo })
                                            .Where(a => a.method != null && "get_"+propertyName != a.method.Name)
                                            .Select(a => a.frame);

                if (calls.None())
                {
                    throw new InvalidOperationException(propertyName + " is not a valid command name for this context");
                }
            }
        }

        public void Dispose()
        {
            lock (_cache)
            {
                // Disposal happens under the lock, so it cannot interleave with a concurrent Get.
                _cache.ForEach(a => a.Value.Dispose());
            }

            _registeredViewModels.Dispose();
        }

        /// <summary>
        /// One object plays both roles. The fluent builder is passed to ObservableViewModel as its
        /// creation parameters, and the defaults come from DefaultObservableBehavior until the
        /// caller replaces them through the public setters.
        /// </summary>
        private class Builder<TSource> : IObservableViewModelBuilder<TSource>, IObservableViewModelCreationParameters<TSource>
        {
            public Builder(ViewModelBase owner, ISchedulers schedulers)
            {
                Owner = owner;
                Schedulers = schedulers;

                var behavior = new DefaultObservableBehavior<TSource>(this.Owner);
                SubscribeBehavior = behavior.Subscribe;
                StateSelector = behavior.StateSelector;
            }

            public IObservableViewModel<TSource> ToViewModel()
            {
                return new ObservableViewModel<TSource>(this);
            }

            public ISchedulers Schedulers { get; private set; }

            public string Name { get; set; }

            public ViewModelBase Owner { get; private set; }

            public Func<IObservable<TSource>> SourceSelector { get; set; }

            public Func<Func<IObservable<TSource>>, IObserver<IValueContext<TSource>>, IDisposable> SubscribeBehavior { get; set; }

            public Func<Notification<IValueContext<TSource>>, string> StateSelector { get; set;}
        }
    }
}
