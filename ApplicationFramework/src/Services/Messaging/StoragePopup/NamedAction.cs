using System.Reactive;
using velneNex.Umbrella;

namespace ApplicationFramework.Services.Messaging.StoragePopup
{
    /// <summary>
    /// A button of the storage popup: its caption and what it does.
    /// </summary>
    public class NamedAction
    {
        public NamedAction(string actionName, IAsyncValue<Unit> action)
        {
            ActionName = actionName;
            Action = action;
        }

        public string ActionName { get; private set; }

        public IAsyncValue<Unit> Action { get; private set; }
    }
}
