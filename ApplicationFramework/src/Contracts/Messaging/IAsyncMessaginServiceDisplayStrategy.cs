/*
 * Describes one way of displaying a message, whose ShowAndWaitForExit returns an IAsyncValue of
 * Unit.
 */
using velneNex.Umbrella;
using System.Reactive;
using System.Reactive.Linq;

namespace ApplicationFramework.Contracts.Messaging
{
    public interface IAsyncMessaginServiceDisplayStrategy
    {
        IAsyncValue<Unit> ShowAndWaitForExit();
    }
}
