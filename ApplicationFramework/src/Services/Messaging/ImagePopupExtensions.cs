/*
 * Hooks the image popup into an async messaging service and shows it. RegisterImagePopup must run
 * first: it pairs ImagePopupViewModel with ImagePopupControl and passes the view model's Completed
 * and Canceled members. Show then builds a view model holding the service locator and hands it to
 * ShowAsync.
 */
using System.Reactive;
using ApplicationFramework.Contracts.Messaging;
using CommonServiceLocator;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Services.Messaging
{
    public static class ImagePopupExtensions
    {
        public static IAsyncMessagingService RegisterImagePopup(this IAsyncMessagingService service)
        {
            service.Register<ImagePopupViewModel, ImagePopupControl>(vm => vm.Completed, vm => vm.Canceled);
            return service;
        }

        /// <summary>
        /// Shows the image popup; completes once it is closed, whatever the result.
        /// </summary>
        public static IAsyncValue<Unit> Show(this IAsyncMessagingService service, IServiceLocator serviceLocator)
        {
            var vm = new ImagePopupViewModel
            {
                ServiceLocator = serviceLocator
            };

            // The schedulers come from the same locator the view model gets, and SelectValueUnit
            // drops the dialog's result.
            return service.ShowAsync(serviceLocator.GetInstance<ISchedulers>(), vm).SelectValueUnit();
        }
    }
}
