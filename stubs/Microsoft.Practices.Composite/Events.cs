// Replaces Prism 2's Microsoft.Practices.Composite.Events IEventAggregator and EventAggregator.
// The code only registers and injects them and publishes no event, so they hold no members.
namespace Microsoft.Practices.Composite.Events
{
    public interface IEventAggregator
    {
    }

    public class EventAggregator : IEventAggregator
    {
    }
}
