using System.Diagnostics;
using System.Reactive;
using System.Reactive.Concurrency;
using ApplicationFramework.Contracts;
using velneNex.Umbrella;

namespace ApplicationFramework.Services
{
    public class EmailService : IEmailService
    {
        /// <summary>
        /// Hands a mailto link to the shell, which opens the default mail program.
        /// </summary>
        public IAsyncValue<Unit> Send(IScheduler scheduler, string to)
        {
            return AsyncValue.DeferredStart(() =>
            {
                Process.Start(new ProcessStartInfo("mailto:" + to) { UseShellExecute = true });
                return Unit.Default;
            }, scheduler);
        }
    }
}
