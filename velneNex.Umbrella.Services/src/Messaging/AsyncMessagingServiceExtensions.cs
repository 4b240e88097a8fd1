/*
 * A registration shortcut for views with a public parameterless constructor: each show creates a
 * new TView through Activator.CreateInstance, and the service is returned for chaining.
 */
using System;
using System.Windows;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Services.Messaging
{
    public static class AsyncMessagingServiceExtensions
    {
        public static AsyncMessagingService Register<TViewModel, TView>(this AsyncMessagingService service)
            where TViewModel : IMessagingViewModel
            where TView : FrameworkElement
        {
            service.Register<TViewModel, TView>(Activator.CreateInstance<TView>);
            return service;
        }
    }
}
