/*
 * Implements the modal locking for a single WPF window. While any popup is open, the window stops
 * hit testing and a fade element animates to half opacity. When the last popup closes, the window
 * takes input again and the element returns to full opacity. The manager also hides every popup
 * when the window is deactivated and re-shows the newest one on the next activation. Dispose ends
 * that activation subscription.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Services.Messaging.DisplayStrategies
{
    public class SingleModalPopupManager : ModalPopupManager, IPopupManager, IDisposable
    {
        private readonly IScheduler _dispatcher;
        private readonly FrameworkElement _window;
        private readonly UIElement _elementToFade;
        private Storyboard _storyboard;
        private IDisposable _activationSubscription;

        public SingleModalPopupManager(IScheduler dispatcher, Window window, UIElement elementToFade = null)
            : base(dispatcher)
        {
            _dispatcher = dispatcher;
            _window = window;
            // When no element is given, the whole window is faded.
            _elementToFade = elementToFade ?? _window;

            var activated = Observable.FromEventPattern(h => window.Activated += h,
                                                        h => window.Activated -= h);
            var deactivated = Observable.FromEventPattern(h => window.Deactivated += h,
                                                          h => window.Deactivated -= h);


            // Each Deactivated event hides all popups; SelectMany then waits for the next
            // Activated event on the dispatcher and makes the last popup visible. LastOrDefault
            // yields null when the list is empty, and Maybe then does nothing.
            _activationSubscription = deactivated.Do(
                                                     _ => Popups.ForEach(
                                                                 p => p.Mode = PopupDisplayStrategy.DisplayMode.Hidden))
                                                 .SelectMany(
                                                     _ =>
                                                         activated.Take(
                                                             1, _dispatcher))
                                                 .Do(
                                                     _ =>
                                                         Popups.LastOrDefault().Maybe(
                                                             p => p.Mode =
                                                                  PopupDisplayStrategy.DisplayMode.Visible)).Subscribe(
                                                                      _ => { }, e => this.Log().Error("Popup auto hide on window activation failed", e));
        }

        protected override void Lock()
        {
            _window.IsHitTestVisible = false;
            // The running storyboard is paused before a new one targets Opacity, so an unfinished
            // fade stops advancing when the next one starts.
            _storyboard.Maybe(s => s.Pause());
            _storyboard = new Storyboard();

            // Only a target value is given, so the animation runs from the current opacity to 0.5
            // over 300 ms with a quadratic ease-out; Unlock goes back to 1 in 100 ms.
            var animation = new DoubleAnimation(.5, new Duration(TimeSpan.FromMilliseconds(300)))
                                {
                                    EasingFunction = new QuadraticEase() {EasingMode = EasingMode.EaseOut}
                                };

            Storyboard.SetTarget(animation, _elementToFade);
            Storyboard.SetTargetProperty(
                animation, new PropertyPath("Opacity"));
            _storyboard.Children.Add(animation);
            _storyboard.Begin();

        }

        protected override void Unlock()
        {
            _window.IsHitTestVisible = true;
            _storyboard.Maybe(s => s.Pause());
            _storyboard = new Storyboard();

            var animation = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(100)))
                                {
                                    EasingFunction = new QuadraticEase() {EasingMode = EasingMode.EaseOut}
                                };

            Storyboard.SetTarget(animation, _elementToFade);
            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
            _storyboard.Children.Add(animation);
            _storyboard.Begin();
        }

        public void Dispose()
        {
            // Disposing the subscription removes the Activated and Deactivated handlers that
            // FromEventPattern attached.
            _activationSubscription.SafeDispose();
            _activationSubscription = null;
        }
    }
}
