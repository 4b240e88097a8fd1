using System;
using System.Security.Principal;

namespace velneNex.Umbrella.Async
{
    /// <summary>
    /// Runs service actions asynchronously under an identity, in the Begin/End pattern.
    /// </summary>
    public interface IActionService
    {
        IIdentity Identity { get; set; }

        IAsyncResult Begin<T>(AsyncCallback callback, object asyncState, Func<T> action);

        T End<T>(IAsyncResult result);
    }
}
