/*
 * Decorates commands so that Execute first asks OK/Cancel in a MessageBox and forwards to the
 * inner command only on OK. While the prompt is open, Showing is true. CanExecute then returns
 * false, and each toggle raises CanExecuteChanged so bound controls update. The async variant also
 * passes IsExecuting through, and passes on the inner command's PropertyChanged events for that
 * property.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation.Commands
{
    internal class ConfirmationCommandDecorator: ICommand
    {
        private readonly ICommand inner;
        private readonly Func<object, string> _message;
        private readonly Func<object, string> _title;
        private bool _showing;
        /// <summary>
        /// The setter raises CanExecuteChanged on each change, so controls are disabled while the
        /// prompt is open and re-enabled after.
        /// </summary>
        public bool Showing
        {
            get { return _showing; }
            private set
            {
                _showing = value;
                CanExecuteChanged.Raise(this, new EventArgs());
            }
        }

        public ConfirmationCommandDecorator(ICommand inner, Func<object, string> message, Func<object, string> title)
        {
            if (inner == null)
            {
                throw new ArgumentNullException("inner");
            }
            this.inner = inner;
            _message = message;
            _title = title;
            // Inner notifications are re-raised with the inner command as sender, not this
            // decorator.
            inner.CanExecuteChanged += (snd, evt) => CanExecuteChanged.Raise(snd, evt);
        }

        public void Execute(object parameter)
        {
            Showing = true;
            // MessageBox.Show blocks until the user answers; the text is computed from the
            // parameter each time, and any answer other than OK skips the inner command.
            var result = MessageBox.Show(_message(parameter), _title(parameter), MessageBoxButton.OKCancel);
            Showing = false;
            if (result == MessageBoxResult.OK)
            {
                inner.Execute(parameter);
            }
        }

        public bool CanExecute(object parameter)
        {
            // A command that the inner command allows is still refused while the prompt is
            // showing.
            return !Showing && inner.CanExecute(parameter);
        }

        public event EventHandler CanExecuteChanged;
    }

    internal class AsyncConfirmationCommandDecorator<T>: IAsyncCommand2
        where T: IAsyncCommand2, INotifyPropertyChanged
    {
        private readonly T inner;
        private readonly Func<object, string> _message;
        private readonly Func<object, string> _title;
        private bool _showing;
        public bool Showing
        {
            get { return _showing; }
            private set
            {
                _showing = value;
                CanExecuteChanged.Raise(this, new EventArgs());
            }
        }

        public AsyncConfirmationCommandDecorator(T inner, Func<object, string> message, Func<object, string> title)
        {
            if (inner == null)
            {
                throw new ArgumentNullException("inner");
            }
            this.inner = inner;
            _message = message;
            _title = title;
            inner.CanExecuteChanged += (snd, evt) => CanExecuteChanged.Raise(snd, evt);
            inner.PropertyChanged += (snd, evt) =>
            {
                // Only IsExecuting changes, or a null name meaning all properties, are passed on;
                // other inner property changes are dropped.
                if ((evt.PropertyName == "IsExecuting" || evt.PropertyName == null) && PropertyChanged != null)
                {
                    PropertyChanged(snd, evt);
                }
            };
        }

        public void Execute(object parameter)
        {
            Showing = true;
            var result = MessageBox.Show(_message(parameter), _title(parameter), MessageBoxButton.OKCancel);
            Showing = false;
            if (result == MessageBoxResult.OK)
            {
                inner.Execute(parameter);
            }
        }

        public bool CanExecute(object parameter)
        {
            return !Showing && inner.CanExecute(parameter);
        }

        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// Reads straight through to the inner command, so it matches the forwarded IsExecuting
        /// notifications.
        /// </summary>
        public bool IsExecuting
        {
            get { return inner.IsExecuting; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
