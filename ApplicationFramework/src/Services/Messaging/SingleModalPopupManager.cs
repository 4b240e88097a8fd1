/*
 * Keeps a stack of modal popups over one window and shows only the newest. Open and Close run on
 * the dispatcher under a lock on the list. Opening hides the previous top or, for the first popup,
 * blocks and dims the window; closing reshows the new top or, when none remain, unblocks and
 * brightens it. A subscription to the window's activation events hides every popup while the
 * window is inactive and reshows the top one on reactivation; Dispose ends only that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Animation;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace ApplicationFramework.Services.Messaging
{
    public class SingleModalPopupManager : IPopupManager, IDisposable
    {
        private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private readonly ISchedulers _schedulers;
        /// <summary>
        /// Ordered from oldest to newest; the last entry is the visible popup, and the list is also
        /// the lock object.
        /// </summary>
        private readonly List<PopupDisplayStrategy> _opennedPopups = new List<PopupDisplayStrategy>();
        private readonly FrameworkElement _window;
        private readonly UIElement _elementToFade;
        private Storyboard _storyboard;
        private IDisposable _activationSubscription;

        public SingleModalPopupManager(ISchedulers schedulers, Window window, UIElement elementToFade = null)
        {
            _schedulers = schedulers;
            _window = window;
            // Defaults to the window itself when no element is given.
            _elementToFade = elementToFade ?? _window;

            var activatedEvent = Observable.FromEventPattern(h => window.Activated += h, h => window.Activated -= h);
            var deActivatedEvent = Observable.FromEventPattern(h => window.Deactivated += h, h => window.Deactivated -= h);

            // Each Deactivated hides every popup, then waits for one later Activated, observed on
            // the dispatcher, to show the last. An error is logged and ends the subscription, so
            // auto-hiding stops from then on.
            _activationSubscription = deActivatedEvent.Do(_ => _opennedPopups.ForEach(p => p.Hide()))
                                                      .SelectMany(_ => activatedEvent.Take(1, schedulers.Dispatcher))
                                                      .Do(_ => _opennedPopups.LastOrDefault().Maybe(p => p.Show()))
                                                      .Subscribe(_ => { }, e => _log.Error("Popup auto hide on window activation failed", e));
        }

        public IAsyncValue<Unit> Open(PopupDisplayStrategy popup)
        {
            return AsyncValue.DeferredStart(() =>
            {
                lock (_opennedPopups)
                {
                    // The new popup is shown before the previous top is hidden.
                    popup.Show();
                    var lastPopup = _opennedPopups.LastOrDefault();
                    // An empty list means this is the first popup, so the window is blocked
                    // instead of another popup being hidden.
                    if (lastPopup == null)
                    {
                        DisableRoot();
                    }
                    else
                    {
                        lastPopup.Hide();
                    }

                    _opennedPopups.Add(popup);
                }
                return Unit.Default;
            }, _schedulers.Dispatcher);
        }

        public IAsyncValue<Unit> Close(PopupDisplayStrategy popup)
        {
            return AsyncValue.DeferredStart(() =>
            {
                lock (_opennedPopups)
                {
                    popup.Close();
                    // Remove returns false for a popup not in the list; the current top is still
                    // reshown, or the window re-enabled.
                    _opennedPopups.Remove(popup);
                    var lastPopup = _opennedPopups.LastOrDefault();
                    if (lastPopup == null)
                    {
                        EnableRoot();
                    }
                    else
                    {
                        lastPopup.Show();
                    }
                }
                return Unit.Default;
            }, _schedulers.Dispatcher);
        }

        private void DisableRoot()
        {
            // With hit testing off, the window takes no mouse input while popups are open.
            _window.IsHitTestVisible = false;
            // Pausing the running fade keeps it from competing with the new one. The new animation
            // has only a To value, so it starts from the current opacity: a fade-in paused at 0.8
            // continues down to 0.5.
            _storyboard.Maybe(s => s.Pause());

            _storyboard = new Storyboard();
            var animation = new DoubleAnimation(0.5, new Duration(TimeSpan.FromMilliseconds(300.0))) { EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut } };
            Storyboard.SetTarget(animation, _elementToFade);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
            _storyboard.Children.Add(animation);
            _storyboard.Begin();
        }

        private void EnableRoot()
        {
            _window.IsHitTestVisible = true;
            _storyboard.Maybe(s => s.Pause());

            _storyboard = new Storyboard();
            // Returns to full opacity in 100 ms, faster than the 300 ms dimming.
            var animation = new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(100.0))) { EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut } };
            Storyboard.SetTarget(animation, _elementToFade);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
            _storyboard.Children.Add(animation);
            _storyboard.Begin();
        }

        public void Dispose()
        {
            // Open popups are left as they are; only the activation hooks are removed.
            _activationSubscription.SafeDispose();
            _activationSubscription = null;
        }
    }
}
