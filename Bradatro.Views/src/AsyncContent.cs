/*
 * An attached property that binds an IAsyncValueViewModel to a ContentControl. Changing Source
 * first disposes the previous subscription and clears the content. It then subscribes to the new
 * model's values on the control's dispatcher and calls ViewInitialized. The subscription is kept
 * in a private attached property so that the next change can end it.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Light.Extensions;

namespace Bradatro.Views
{
    /// <summary>
    /// Shows an async value view model in a ContentControl: setting Source tells the model its view
    /// is ready, and each value it loads becomes the control's content.
    /// </summary>
    public static class AsyncContent
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AsyncContent));

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached("Source", typeof(IAsyncValueViewModel), typeof(AsyncContent), new PropertyMetadata(null, OnSourceChanged));

        private static readonly DependencyProperty SubscriptionProperty =
            DependencyProperty.RegisterAttached("Subscription", typeof(IDisposable), typeof(AsyncContent), new PropertyMetadata(null));

        public static IAsyncValueViewModel GetSource(DependencyObject element)
        {
            return (IAsyncValueViewModel)element.GetValue(SourceProperty);
        }

        public static void SetSource(DependencyObject element, IAsyncValueViewModel value)
        {
            element.SetValue(SourceProperty, value);
        }

        private static void OnSourceChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if Source is set on anything other than a ContentControl.
            var control = (ContentControl)element;

            ((IDisposable)control.GetValue(SubscriptionProperty)).SafeDispose();
            control.Content = null;

            var source = e.NewValue as IAsyncValueViewModel;
            // A null source leaves the control cleared and unsubscribed.
            if (source == null)
            {
                return;
            }

            // Subscribing before ViewInitialized means values produced in response to it reach
            // this subscription. An error is logged and ends the subscription, leaving the last
            // content in place.
            control.SetValue(SubscriptionProperty, source.Value
                .ObserveOn(new DispatcherScheduler(control.Dispatcher))
                .Subscribe(context => control.Content = context.Value, ex => _log.Error("Could not show the content", ex)));

            source.ViewInitialized();
        }
    }
}
