using System.Reactive;
using System.Reactive.Subjects;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;

namespace ApplicationFramework.Contracts.Messaging
{
    /// <summary>
    /// Base of the view models shown through the messaging service; Complete and Cancel end the
    /// dialog. Each signal is kept once given, so a dialog ended before the service listens still
    /// closes.
    /// </summary>
    public abstract class MessagingViewModelBase : ViewModelBase
    {
        private readonly AsyncSubject<Unit> _completed = new AsyncSubject<Unit>();
        private readonly AsyncSubject<Unit> _canceled = new AsyncSubject<Unit>();

        public IAsyncValue<Unit> Completed
        {
            get { return _completed.AsAsyncValue(); }
        }

        public IAsyncValue<Unit> Canceled
        {
            get { return _canceled.AsAsyncValue(); }
        }

        protected void Complete()
        {
            _completed.OnNext(Unit.Default);
            _completed.OnCompleted();
        }

        protected void Cancel()
        {
            _canceled.OnNext(Unit.Default);
            _canceled.OnCompleted();
        }
    }
}
