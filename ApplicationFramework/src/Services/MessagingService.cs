using System.Reactive.Linq;
using System.Windows;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Services.Messaging;

namespace ApplicationFramework.Services
{
    /// <summary>
    /// Message boxes owned by the given window. Each call blocks until the user answers; from
    /// another thread the box is shown on the dispatcher and the call waits for it.
    /// </summary>
    public class MessagingService : IMessagingService
    {
        private readonly ISchedulers _schedulers;
        private readonly Window _owner;

        public MessagingService(ISchedulers schedulers, Window owner)
        {
            _schedulers = schedulers;
            _owner = owner;
        }

        public MessageBoxResult Show(string text, string caption, MessageBoxButton buttons = MessageBoxButton.OK)
        {
            if (_owner.Dispatcher.CheckAccess())
            {
                return MessageBox.Show(_owner, text, caption, buttons);
            }

            return Observable.Start(() => MessageBox.Show(_owner, text, caption, buttons), _schedulers.Dispatcher).Wait();
        }

        public void Show(string text)
        {
            Show(text, string.Empty);
        }
    }
}
