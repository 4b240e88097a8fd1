using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows.Controls.Primitives;
using ApplicationFramework.Contracts.Messaging;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace ApplicationFramework.Services.Messaging
{
    /// <summary>
    /// Shows a popup through a popup manager and completes when the popup closes; one instance
    /// shows at most one popup.
    /// </summary>
    public class PopupDisplayStrategy : IAsyncMessaginServiceDisplayStrategy
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IPopupManager _popupManager;
        private readonly IAsyncValue<Popup> _popupProvider;
        private readonly IScheduler _backgroundScheduler;
        private Popup _popup;
        /// <summary>
        /// Set while the manager hides the popup, so the Closed event this raises is not taken as
        /// the popup's end.
        /// </summary>
        private bool _isHidden;

        public PopupDisplayStrategy(IPopupManager popupManager, IAsyncValue<Popup> popupProvider, IScheduler backgroundScheduler)
        {
            _popupManager = popupManager;
            _popupProvider = popupProvider;
            _backgroundScheduler = backgroundScheduler;
        }

        public IAsyncValue<Unit> ShowAndWaitForExit()
        {
            if (_popup != null)
            {
                return Observable.Throw<Unit>(new InvalidOperationException("Cannot open popup twice."), _backgroundScheduler)
                                 .AsAsyncValue();
            }

            // The popup is stored before the manager opens it, because opening calls Show.
            return _popupProvider.Do(p => _popup = p)
                                 .SelectMany(p => _popupManager.Open(this).Select(_ => p))
                                 .SelectMany(p => Observable.FromEventPattern(h => p.Closed += h, h => p.Closed -= h)
                                                            .Where(_ => !_isHidden)
                                                            .Take(1, _backgroundScheduler))
                                 .SelectUnit()
                                 .Finally(() => _popupManager.Close(this).Subscribe(_ => { }, e => _log.Error("Failed to close popup.", e)))
                                 .AsAsyncValue();
        }

        public void Show()
        {
            if (_popup == null)
            {
                throw new InvalidOperationException("You must use ShowAndWaitForExit");
            }
            _popup.IsOpen = true;
            _isHidden = false;
        }

        public void Hide()
        {
            // Set before IsOpen is cleared, because clearing it raises Closed.
            _isHidden = true;
            _popup.IsOpen = false;
        }

        public void Close()
        {
            _isHidden = false;
            // Closing may come before any popup was provided.
            _popup.Maybe(p => p.IsOpen = false);
        }
    }
}
