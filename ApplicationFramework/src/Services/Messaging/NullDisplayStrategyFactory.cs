/*
 * Supplies a display strategy that shows nothing: the factory ignores its schedulers and element,
 * and ShowAndWaitForExit returns an async value that never finishes on its own.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using ApplicationFramework.Contracts.Messaging;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Services.Messaging
{
    public class NullDisplayStrategyFactory : IAsyncMessaginServiceDisplayStrategyFactory
    {
        public IAsyncMessaginServiceDisplayStrategy Create(ISchedulers schedulers, FrameworkElement element)
        {
            return new NullDisplayStrategy();
        }
    }
    
    public class NullDisplayStrategy : IAsyncMessaginServiceDisplayStrategy
    {
        public IAsyncValue<Unit> ShowAndWaitForExit()
        {
            // Only this method can reach the subject, and it never emits or completes; Finally
            // disposes it once the subscriber unsubscribes.
            var subject = new Subject<Unit>();
            return subject.Finally(subject.Dispose).AsAsyncValue();
        }
    }
}
