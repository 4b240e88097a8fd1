using System;
using System.Threading;

namespace velneNex.Umbrella.Concurrency
{
    /// <summary>
    /// Runs the action on the first Dispose only.
    /// </summary>
    public sealed class DisposableAction : IDisposable
    {
        private Action _action;

        public DisposableAction(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            var action = Interlocked.Exchange(ref _action, null);
            if (action != null)
                action();
        }
    }
}
