/*
 * Shows short notifications through the async messaging service. RegisterNotification must run
 * first so that the service knows which control to build for a NotificationViewModel. Notify then
 * shows one and reports only completion, as Unit. Both SerialNotify overloads share one static
 * SerialDisposable, so starting a new serial notification disposes the subscription of the
 * previous one, and each is cut off after maxDisplayTime.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ApplicationFramework.Contracts.Messaging;
using ApplicationFramework.Services.Messaging;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Services.Messaging
{
    public static class NotificationExtensions
    {
        public static IAsyncMessagingService RegisterNotification(this IAsyncMessagingService service)
        {
            // Both selectors return an async value that completes at once on the immediate
            // scheduler without emitting. The password prompt passes the view model's own
            // Completed and Canceled values here instead.
            service.Register<NotificationViewModel, NotificationControl>(_ => Observable.Empty<Unit>(Scheduler.Immediate).AsAsyncValue(),
                                                                       _ => Observable.Empty<Unit>(Scheduler.Immediate).AsAsyncValue());
            return service;
        }

        public static IAsyncValue<Unit> Notify(this IAsyncMessagingService service, string title, string text, ISchedulers schedulers)
        {
            var vm = new NotificationViewModel()
                     {
                         Title = title,
                         Text = text
                     };

            return service.ShowAsync(schedulers, vm).SelectValueUnit();
        }

        /// <summary>
        /// Static, so it is shared by every service and by both SerialNotify overloads; assigning
        /// Disposable disposes whatever was assigned before.
        /// </summary>
        private static readonly SerialDisposable _serialNotifySubscription = new SerialDisposable();

        public static IDisposable SerialNotify(this IAsyncMessagingService service, TimeSpan maxDisplayTime, string title, string text, ISchedulers schedulers)
        {
            var vm = new NotificationViewModel()
                     {
                         Title = title,
                         Text = text
                     };


            // When maxDisplayTime passes with no element or completion, Timeout signals a
            // TimeoutException on the thread pool and drops its ShowAsync subscription; the empty
            // error handler swallows that exception. The assignment yields the new subscription,
            // which the caller can dispose to end it early.
            return _serialNotifySubscription.Disposable = service.ShowAsync(schedulers, vm)
                                                                 .Timeout(maxDisplayTime, schedulers.ThreadPool)
                                                                 .Subscribe(_ => { }, _ => { });
        }

        public static IDisposable SerialNotify(this IAsyncMessagingService service, TimeSpan maxDisplayTime, string title, string text, System.Windows.Input.ICommand clickCommand, ISchedulers schedulers)
        {
            var vm = new NotificationViewModel()
                     {
                         Title = title,
                         Text = text,
                         ClickCommand = clickCommand
                     };

            // Same pipeline as the overload above; only ClickCommand on the view model differs.
            return _serialNotifySubscription.Disposable = service.ShowAsync(schedulers, vm)
                                                                 .Timeout(maxDisplayTime, schedulers.ThreadPool)
                                                                 .Subscribe(_ => { }, _ => { });
        }
    }
}
