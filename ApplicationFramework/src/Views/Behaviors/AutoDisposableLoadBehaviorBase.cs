/*
 * Base for behaviors whose work should be active only while the element is loaded. Derived classes
 * return a disposable from Attach. It runs right away on attach, even before the element is
 * loaded, and the loaded flag stops the first Loaded event from running it twice. Unloaded
 * disposes that result and clears the flag, so the next Loaded calls Attach again. Detaching
 * disposes everything held in _subscriptions.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Interactivity;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Views.Extensions;

namespace ApplicationFramework.Views.Behaviors
{
    public abstract class AutoDisposableLoadBehaviorBase<T> : Behavior<T> where T : FrameworkElement
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private CompositeDisposable _subscriptions = new CompositeDisposable();

        protected abstract IDisposable Attach();

        protected override void OnAttached()
        {
            base.OnAttached();

            // Holds the current Attach result; assigning a new value disposes the previous one.
            var serial = new SerialDisposable().DisposeWith(_subscriptions);

            // Shared by the Loaded and Unloaded pipelines to keep exactly one live Attach result.
            bool loaded = false;
            AssociatedObject.ObserveLoaded()
                .SelectUnit()
                .StartWith(Scheduler.Immediate, Unit.Default)
                .Do(_ =>
                    {
                        if (!loaded)
                        {
                            loaded = true;
                            serial.Disposable = Attach();
                        }
                    })
                .Subscribe(_ => { },
                    e => _log.Error("loaded subscription failed (Attach() throw an exception ?)", e))
                .DisposeWith(_subscriptions);


            // Disposing the Attach result on unload means no handlers stay attached while the
            // element is out of the tree.
            AssociatedObject.ObserveUnloaded()
                .Do(_ =>
                    {
                        loaded = false;
                        serial.Disposable = null;
                    })
                .Subscribe(_ => { },
                    e => _log.Error("unloaded subscription failed", e))
                .DisposeWith(_subscriptions);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Ends both event pipelines and, through the serial held in the composite, the current
            // Attach result.
            _subscriptions.SafeDispose();
            _subscriptions = null;
        }
    }
}
