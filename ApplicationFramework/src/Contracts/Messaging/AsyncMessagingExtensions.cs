/*
 * Shortcut for registering a view model and view pair with the messaging service.
 * Activator.CreateInstance<TView> is passed on as the view factory, so TView needs a public
 * parameterless constructor.
 */
namespace ApplicationFramework.Contracts.Messaging
{
    using System;
    using System.Windows;

    public static class AsyncMessagingExtensions
    {
        public static IAsyncMessagingService Register<TViewModel, TView>(this IAsyncMessagingService service, Func<TViewModel, velneNex.Umbrella.IAsyncValue<System.Reactive.Unit>> complete, Func<TViewModel, velneNex.Umbrella.IAsyncValue<System.Reactive.Unit>> cancel)
            where TView : FrameworkElement
        {
            return service.Register<TViewModel, TView>(Activator.CreateInstance<TView>, complete, cancel);
        }
    }
}
