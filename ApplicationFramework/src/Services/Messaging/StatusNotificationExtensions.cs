/*
 * Shows short status texts through the async messaging service, all in one existing element.
 * RegisterStatusNotification must first be called with that element. Status shows a message and
 * reports completion as Unit, while SerialStatus keeps one status at a time by disposing the
 * previous subscription when a new one starts.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ApplicationFramework.Contracts.Messaging;
using ApplicationFramework.Extensions;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;

namespace ApplicationFramework.Services.Messaging
{
    /// <summary>
    /// Carries only the text, as a plain property with no change notification.
    /// </summary>
    public class StatusNotificationViewModel
    {
        public string Text { get; set; }
    }
    
    public static class StatusNotificationExtensions
    {
        public static IAsyncMessagingService RegisterStatusNotification(this IAsyncMessagingService service, System.Windows.FrameworkElement target)
        {
            // The first argument supplies the view, returning the same target element for every
            // status instead of building a control per message. The other two selectors complete
            // at once without a value.
            service.Register<StatusNotificationViewModel, System.Windows.FrameworkElement>(() => target, _ => Observable.Empty<Unit>(Scheduler.Immediate).AsAsyncValue(),
                                                                       _ => Observable.Empty<Unit>(Scheduler.Immediate).AsAsyncValue());
            return service;
        }

        public static IAsyncValue<Unit> Status(this IAsyncMessagingService service, string text, ISchedulers schedulers)
        {
            var vm = new StatusNotificationViewModel()
                     {
                         Text = text
                     };

            return service.ShowAsync(schedulers, vm).SelectValueUnit();
        }

        /// <summary>
        /// Separate from the field in NotificationExtensions, so serial statuses and serial
        /// notifications don't cancel each other, though every serial status on any service cancels
        /// the one before it.
        /// </summary>
        private static readonly SerialDisposable _serialNotifySubscription = new SerialDisposable();

        public static IDisposable SerialStatus(this IAsyncMessagingService service, TimeSpan? maxDisplayTime, string text, ISchedulers schedulers)
        {
            var vm = new StatusNotificationViewModel()
                     {
                         Text = text
                     };


            // maxDisplayTime is nullable here, unlike SerialNotify; any error, timeouts included,
            // is swallowed by the empty handler.
            return _serialNotifySubscription.Disposable = service.ShowAsync(schedulers, vm)
                                                                 .Timeout(maxDisplayTime, schedulers.ThreadPool)
                                                                 .Subscribe(_ => { }, _ => { });
        }

    }
}
