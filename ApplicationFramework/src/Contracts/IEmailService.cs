using System.Reactive;
using System.Reactive.Concurrency;
using velneNex.Umbrella;

namespace ApplicationFramework.Contracts
{
    /// <summary>
    /// Opens a new mail in the user's mail program.
    /// </summary>
    public interface IEmailService
    {
        IAsyncValue<Unit> Send(IScheduler scheduler, string to);
    }
}
