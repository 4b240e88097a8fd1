/*
 * Shows messaging-service content as a custom balloon on the tray icon. The factory holds the icon
 * and an optional timeout, and gives them, together with the schedulers and the element to show,
 * to a new strategy for each message. ShowAndWaitForExit opens the balloon on the dispatcher when
 * subscribed. It completes when the balloon closes or the element is clicked, then closes the
 * balloon if it still shows that element.
 */
using System.Windows;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Controls.Primitives;
using ApplicationFramework.Contracts.Messaging;
using velneNex.Umbrella.Concurrency;
using H.NotifyIcon;
using System.Reactive;
using velneNex.Umbrella;

namespace ApplicationFramework.Services.Messaging
{
  public class SystrayBallonDisplayStrategyFactory : IAsyncMessaginServiceDisplayStrategyFactory
  {
    private readonly TaskbarIcon _icon;
    private readonly TimeSpan? _duration;

    public SystrayBallonDisplayStrategyFactory(TaskbarIcon icon, TimeSpan? duration)
    {
      _icon = icon;
      _duration = duration;
    }

    public IAsyncMessaginServiceDisplayStrategy Create(ISchedulers schedulers, FrameworkElement element)
    {
      return new SystrayBallonDisplayStrategy(_icon, _duration, schedulers, element);
    }
  }

  public class SystrayBallonDisplayStrategy : IAsyncMessaginServiceDisplayStrategy
  {
    private readonly TaskbarIcon _icon;
    private readonly TimeSpan? _duration;
    private readonly ISchedulers _schedulers;
    private readonly FrameworkElement _element;

    public SystrayBallonDisplayStrategy(TaskbarIcon icon, TimeSpan? duration, ISchedulers schedulers, FrameworkElement element)
    {
      _icon = icon;
      _duration = duration;
      _schedulers = schedulers;
      _element = element;
    }

    public IAsyncValue<Unit> ShowAndWaitForExit()
    {
      // Defer together with SubscribeOn(Dispatcher) means the balloon is shown only on
      // subscription, and on the UI thread that owns the icon and element.
      return Observable.Defer(
          () =>
          {
            // Closes any balloon already open so the new element takes its place.
            _icon.CloseBalloon();
            // A null duration passes no timeout; otherwise, e.g., 4 seconds becomes 4000
            // milliseconds, with fractions cut off by the int cast.
            _icon.ShowCustomBalloon(_element, PopupAnimation.Fade, _duration != null ? (int) _duration.Value.TotalMilliseconds : default(int?));

            var trayCloseEvent = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => _icon.TrayBalloonTipClosed += h, h => _icon.TrayBalloonTipClosed -= h);
            // Added with handledEventsToo set to true, so a click still counts after a child
            // control has handled it.
            var mouseDownEvent = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
              h => _element.AddHandler(UIElement.MouseDownEvent, h, true),
              h => _element.RemoveHandler(UIElement.MouseDownEvent, h)
              );
            // Whichever event comes first ends the wait; Take(1) completes the sequence, which
            // triggers Finally.
            return trayCloseEvent
              .Merge(mouseDownEvent, _schedulers.ThreadPool)
              .Take(1, _schedulers.Immediate);
          }
        )
        .Finally(
          () =>
          {
            // Runs on completion, error or unsubscription. The check stops this from closing a
            // balloon that a later message has put in its place.
            _schedulers.Dispatcher.Schedule(() =>
              {
                if (_icon.CustomBalloon != null && _icon.CustomBalloon.Child == _element)
                {
                  _icon.CloseBalloon();
                }
              }
              );
          }
        )
        .SubscribeOn(_schedulers.Dispatcher)
        .SelectValueUnit();
    }
  }
}
