/*
 * Shows one Popup and completes when the user closes it. ShowAndWaitForExit obtains the popup from
 * the provider and registers itself with the popup manager, which makes it visible. It then waits
 * for the first Closed event that hiding did not cause, and finally asks the manager to close it.
 * The manager drives Mode, which maps Visible, Hidden and Closed onto the popup's IsOpen and an
 * _isHidden flag that filters the Closed events.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Services.Messaging.DisplayStrategies
{
    public class PopupDisplayStrategy : IAsyncMessaginServiceDisplayStrategy
    {
        private readonly IPopupManager _popupManager;
        private readonly IAsyncValue<Popup> _popupProvider;
        private readonly IScheduler _backgroundScheduler;
        private Popup _popup;
        private bool _isHidden;
        private DisplayMode _mode;

        public enum DisplayMode
        {
            Visible,
            Hidden,
            Closed
        }

        public PopupDisplayStrategy(
            IPopupManager popupManager,
            IAsyncValue<Popup> popupProvider,
            IScheduler backgroundScheduler)
        {
            _popupManager = popupManager;
            _popupProvider = popupProvider;
            _backgroundScheduler = backgroundScheduler;
        }

        public IAsyncValue<Unit> ShowAndWaitForExit()
        {
            // A second call fails through the returned value, delivered on the background
            // scheduler, instead of throwing directly.
            if( _popup != null )
            {
                return Observable.Throw<Unit>(new InvalidOperationException("Cannot open popup twice."), _backgroundScheduler)
                                 .AsAsyncValue();
            }

            // _popup is stored before the manager's Open runs, because Open sets Mode to Visible,
            // which requires _popup.
            return _popupProvider.Do(p => _popup = p) // avoid async peculiarity ... connect right away
                                 .SelectMany(p => _popupManager.Open(this).Select(_ => p)) // fight a race condition here ... (popup could be closed without being opened :/)
                                 .SelectMany(p => Observable.FromEventPattern(h => p.Closed += h, h => p.Closed -= h)
                                                            .Where( _ => !_isHidden )
                                                            .Take(1, _backgroundScheduler) )
                                 .SelectUnit()
                                 .Finally( () => _popupManager.Close(this).Subscribe( _ => { }, e => this.Log().Error("Failed to close popup.", e)) )
                                 .AsAsyncValue();
        }

        public DisplayMode Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                switch( value )
                {
                    case DisplayMode.Visible:
                        // Visible cannot be set until ShowAndWaitForExit has received the popup
                        // from the provider.
                        if( _popup == null ) throw new InvalidOperationException("You must use ShowAndWaitForExit");
                        _popup.IsOpen = true;
                        _isHidden = false;
                        break;
                    case DisplayMode.Hidden:
                        // The flag is raised before IsOpen turns false, so any Closed event that
                        // closing raises is already filtered as a hide.
                        _isHidden = true;
                        _popup.IsOpen = false;
                        break;
                    case DisplayMode.Closed:
                        // Clearing the flag lets a later Closed event end the wait; Maybe closes
                        // the popup only if one was received.
                        _isHidden = false;
                        _popup.Maybe( p => p.IsOpen = false );
                        break;
                    default: throw new ArgumentOutOfRangeException("value");
                }
            }
        }
    }
}
