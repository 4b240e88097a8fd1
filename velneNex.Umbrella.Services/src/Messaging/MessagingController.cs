/*
 * Lets a caller finish or cancel a message interaction: Complete and Cancel each push a Unit into
 * its own subject, which code in this assembly can observe.
 */
using System.Reactive;
using System.Reactive.Subjects;

namespace velneNex.Umbrella.Services.Messaging
{
    public class MessagingController : IMessagingController
    {
        public void Complete()
        {
            CompleteSubject.OnNext(Unit.Default);
        }

        public void Cancel()
        {
            CancelSubject.OnNext(Unit.Default);
        }
        internal readonly Subject<Unit> CompleteSubject = new Subject<Unit>();
        internal readonly Subject<Unit> CancelSubject = new Subject<Unit>();
    }
}
