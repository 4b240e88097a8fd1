/*
 * Shows nothing: returns an async value over a fresh subject that this class never signals, and
 * disposes the subject when the sequence ends.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace velneNex.Umbrella.Services.Messaging.DisplayStrategies
{
    public class NullDisplayStrategy : IAsyncMessaginServiceDisplayStrategy
    {
        public IAsyncValue<Unit> ShowAndWaitForExit()
        {
            var subject = new Subject<Unit>();
            var observable = subject.Finally(subject.Dispose);
            return observable.AsAsyncValue();
        }
    }
}
