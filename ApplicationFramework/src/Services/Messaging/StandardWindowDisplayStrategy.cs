/*
 * Shows a messaging view in a non-resizable window that is sized to its content and owned by the
 * given window. The result is an async value that completes once the window closes. The factory
 * keeps the owner and creates one strategy per view. Each strategy can show its window only once.
 */
namespace ApplicationFramework.Services.Messaging
{
    using System.Reactive;
    using System.Windows;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Concurrency;
    using velneNex.Umbrella.Extensions;
    using System;
    using ApplicationFramework.Contracts.Messaging;
    using System.Windows.Controls;
    using System.Reactive.Linq;

    public class StandardWindowDisplayStrategyFactory : IAsyncMessaginServiceDisplayStrategyFactory
    {
        private readonly Window _owner;

        public StandardWindowDisplayStrategyFactory(Window owner)
        {
            this._owner = owner;
        }

        public IAsyncMessaginServiceDisplayStrategy Create(ISchedulers schedulers, FrameworkElement element)
        {
            return new StandardWindowDisplayStrategy(schedulers, element, this._owner);
        }
    }

    public class StandardWindowDisplayStrategy : IAsyncMessaginServiceDisplayStrategy
    {
        private readonly ISchedulers _schedulers;
        private readonly FrameworkElement _view;
        private readonly Window _owner;

        /// <summary>
        /// Assigned on the dispatcher when the window is created; once it is non-null, the strategy
        /// has been used.
        /// </summary>
        private Window _window;

        public StandardWindowDisplayStrategy(ISchedulers schedulers, FrameworkElement view, Window owner)
        {
            this._schedulers = schedulers;
            this._view = view;
            this._owner = owner;
        }

        public IAsyncValue<Unit> ShowAndWaitForExit()
        {
            // A second call returns a value that fails on the thread pool instead of throwing
            // synchronously.
            if(this._window != null)
            {
                return Observable.Throw<Unit>(new System.InvalidOperationException("Cannot open window twice."), this._schedulers.ThreadPool).AsAsyncValue();
            }

            // The window is created and shown on the dispatcher scheduler, because WPF windows
            // belong to the thread that creates them.
            return AsyncValue.DeferredStart(() => this._window = new Window
            {
                Content = this._view,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                Owner = this._owner
            }, this._schedulers.Dispatcher)
                .Do(w => w.Show())
                .SelectMany(w => Observable.FromEventPattern(h => w.Closed += h, h => w.Closed -= h).Take(1, this._schedulers.Dispatcher))
                .SelectUnit()
                .Finally(() => this._window.Maybe(w => System.Reactive.Concurrency.Scheduler.Schedule(this._schedulers.Dispatcher, w.Close)))
                .AsAsyncValue();
        }
    }
}
