/*
 * Wraps a Begin/End asynchronous call pair as a command that blocks re-entry while it runs and
 * relays results to subscribers. Execute marks the command busy, which raises CanExecuteChanged so
 * that CanExecute reports false. It then hands Begin, End and a fresh forwarding observer to the
 * async service. The forwarding observer passes each result, error or completion to the
 * subscribers and clears the busy flag, which re-enables the command. An optional boolean
 * dependency adds an extra CanExecute condition, and its changes are relayed as CanExecuteChanged.
 */
using System;
using velneNex.Umbrella.Async;
using System.ComponentModel;
using FrameworkCommand = Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Presentation.Commands;
using velneNex.Umbrella.Dependencies;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Client.Commands
{
    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        readonly List<IObserver<object>> observers = new List<IObserver<object>>();

        public AsyncCommand(IAsyncService asyncService, IDependency<bool> canExecute, Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, T> end)
        {
            AsyncService = asyncService;
            CanExecuteDependency = canExecute;
            Begin = begin;
            End = end;

            // Any property change on the dependency is relayed as CanExecuteChanged so that bound
            // controls query CanExecute again.
            if (CanExecuteDependency != null)
                CanExecuteDependency.PropertyChanged += OnCanExecuteChanged;
        }

        public IAsyncService AsyncService { get; private set; }

        public IDependency<bool> CanExecuteDependency { get; private set; }

        public Func<AsyncCallback, object, IAsyncResult> Begin { get; private set; }

        public Func<IAsyncResult, T> End { get; private set; }

        public IDisposable Subscribe(IObserver<object> observer) => observers.Subscribe(observer);

        public bool CanExecute(object parameter)
        {
            // Busy takes priority, so the dependency is not consulted while a call is pending;
            // with no dependency the command is enabled whenever it is idle.
            if (IsExecuting)
                return false;

            return CanExecuteDependency == null || CanExecuteDependency.Value;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            IsExecuting = true;
            AsyncService.Invoke(Begin, End, Observer);
        }

        private bool isExecuting;

        public bool IsExecuting
        {
            get { return isExecuting; }
            private set
            {
                isExecuting = value;
                this.Notify(PropertyChanged, x => x.IsExecuting);
                // OnCanExecuteChanged ignores its event arguments, so every change of the flag
                // raises CanExecuteChanged.
                OnCanExecuteChanged(this, new PropertyChangedEventArgs(null));
            }
        }

        public IObserver<T> Observer
        {
            get
            {
                return new Observer<T>(item =>
                                       {
                                           // Subscribers are iterated over a snapshot so that one
                                           // can unsubscribe during notification. With no
                                           // subscribers a result leaves IsExecuting set, whereas
                                           // error and completion clear it regardless.
                                           observers.ToArray().ForEach(x =>
                                                                       {
                                                                           x.OnNext(item);
                                                                           IsExecuting = false;
                                                                       });
                                       },
                                       ex =>
                                       {
                                           observers.ToArray().ForEach(x => x.OnError(ex));
                                           IsExecuting = false;
                                       },
                                       () =>
                                       {
                                           observers.ToArray().ForEach(x => x.OnCompleted());
                                           IsExecuting = false;
                                       });
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnCanExecuteChanged(object sender, PropertyChangedEventArgs e)
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }
    }
}
