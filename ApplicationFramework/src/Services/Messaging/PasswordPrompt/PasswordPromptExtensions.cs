/*
 * Registers the password prompt with the async messaging service and shows it, turning the
 * dialog's outcome into the entered text. The service ends the prompt through the view model's
 * Completed and Canceled values, and PasswordPrompt emits Value only for an Ok result.
 */
using System.Reactive;
using System.Reactive.Linq;
using ApplicationFramework.Contracts.Messaging;
using CommonServiceLocator;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Services.Messaging.PasswordPrompt
{
    public static class PasswordPromptExtensions
    {
        public static IAsyncMessagingService RegisterPasswordPrompt(this IAsyncMessagingService service)
        {
            // These selectors hand the service the view model's own Completed and Canceled values
            // to wait on.
            service.Register<PasswordPromptViewModel, PasswordPromptControl>(vm => vm.Completed, vm => vm.Canceled);
            return service;
        }
        
        public static IAsyncValue<string> PasswordPrompt(this IAsyncMessagingService service,
                                                         IServiceLocator serviceLocator,
                                                         string title,
                                                         string message,
                                                         string tooltip,
                                                         PasswordPromptViewModel.PromptType type = PasswordPromptViewModel.PromptType.Password,
                                                         string defaultValue = null)
        {
            var vm = new PasswordPromptViewModel()
            {
                ServiceLocator = serviceLocator,
                Caption = title,
                Text = message,
                Information = tooltip,
                Value = defaultValue,
                Type = type
            };

            // The locator must have ISchedulers registered, because the display runs on those
            // schedulers.
            var schedulers = serviceLocator.GetInstance<ISchedulers>();

            // Value is read when the result arrives, so it holds what was typed, or defaultValue
            // if nothing was changed. Any result other than Ok gives an empty sequence, so a
            // canceled prompt completes with no element and callers must handle that case.
            return service.ShowAsync(schedulers, vm).SelectMany(result => (result == MessaggingResult.Ok ? Observable.Return(vm.Value, schedulers.Immediate) : Observable.Empty<string>(schedulers.Immediate))).AsAsyncValue();
        }
    }
}
