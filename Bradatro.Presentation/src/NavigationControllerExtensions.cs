/*
 * Extension methods that turn navigation to application pages into commands and one-line calls.
 * The two GetNavigateToCommand overloads fetch a named command from the view model's command
 * provider, optionally gated by a canExecute observable. They configure it through NavigateTo,
 * which navigates on execute and on failure shows an error message naming the page. The remaining
 * methods each send the controller to one fixed ApplicationPages value, with an optional step or
 * file list parameter in two of them.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Bradatro.Entities;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Navigation;
using velneNex.Umbrella.Presentation.Light;
using System.Reactive;
using System.Reactive.Linq;
using ApplicationFramework.Storage;


namespace Bradatro.Presentation
{
    public static class NavigationControllerExtensions
    {
        public static ICommand GetNavigateToCommand(this ViewModelBase viewModel, string commandName, IObservable<bool> canExecute, ApplicationPages page, string displayPageName)
        {
            // canExecute is applied to the builder first, and NavigateTo then adds the execute and
            // error handlers to that gated builder.
            return viewModel.CommandProvider().Get(commandName, builder => NavigateTo(builder.CanExecute(canExecute), viewModel.Services().Navigation, page, viewModel.Services().Messaging, displayPageName));
        }

        /// <summary>
        /// Same as the overload above but with no canExecute gating.
        /// </summary>
        public static ICommand GetNavigateToCommand(this ViewModelBase viewModel, string commandName, ApplicationPages page, string displayPageName)
        {
            return viewModel.CommandProvider().Get(commandName, builder => NavigateTo(builder, viewModel.Services().Navigation, page, viewModel.Services().Messaging, displayPageName));
        }

        /// <summary>
        /// Generic in the page type, so it works with any navigation controller; the command
        /// parameter is ignored, and a displayPageName of "Preferences" gives the message "Cannot
        /// open Preferences page".
        /// </summary>
        public static ICommandBuilder2<TParam> NavigateTo<TParam, TPage>(this ICommandBuilder2<TParam> builder, INavigationController<TPage> controller, TPage page, velneNex.Umbrella.Services.Messaging.IMessagingService messagingService, string displayPageName)
        {
            return builder
                    .Execute(_ => controller.NavigateTo(page))
                    .Error(_ => messagingService.Show("Cannot open {0} page".InvariantCultureFormat(displayPageName), "Bradatro Backup Application Error")); 
        }

        public static void NavigateToBradatroLogin(this INavigationController<ApplicationPages> controller)
        {
            controller.NavigateTo(ApplicationPages.BradatroLogin);
        }

        /// <summary>
        /// Selects one of the three first-run pages; any value other than 2 or 3, such as 0 or 7,
        /// lands on step 1 just like the default.
        /// </summary>
        public static void NavigateToFirstUxStep1(this INavigationController<ApplicationPages> controller, int step = 1)
        {            
            switch (step)
            {
                case 1:
                    controller.NavigateTo(ApplicationPages.FirstUxStep1);
                    break;
                case 2:
                    controller.NavigateTo(ApplicationPages.FirstUxStep2);
                    break;
                case 3:
                    controller.NavigateTo(ApplicationPages.FirstUxStep3);
                    break;
                default:
                    controller.NavigateTo(ApplicationPages.FirstUxStep1);
                    break;
            }
        }

        public static void NavigateToRegister(this INavigationController<ApplicationPages> controller)
        {
            controller.NavigateTo(ApplicationPages.Register);
        }

        public static void NavigateToAbout(this INavigationController<ApplicationPages> controller)
        {
            controller.NavigateTo(ApplicationPages.About);
        }

        
        public static void NavigateToManualUpload(this INavigationController<ApplicationPages> controller)
        {
            controller.NavigateTo(ApplicationPages.ManualUpload);
        }

        /// <summary>
        /// Passes the file list string to the controller together with the ManualUpload page.
        /// </summary>
        public static void NavigateToManualUpload(this INavigationController<ApplicationPages> controller, string filelist)
        {
            controller.NavigateTo(ApplicationPages.ManualUpload,filelist);
        }

        public static void NavigateToPreferences(this INavigationController<ApplicationPages> controller)
        {
            controller.NavigateTo(ApplicationPages.Preferences);
        }

        public static void NavigateToQuality(this INavigationController<ApplicationPages> controller)
        {
            controller.NavigateTo(ApplicationPages.Quality);
        }

        public static void NavigateToAccount(this INavigationController<ApplicationPages> controller)
        {
            controller.NavigateTo(ApplicationPages.Account);
        }

        public static void NavigateToPrivacy(this INavigationController<ApplicationPages> controller)
        {
            controller.NavigateTo(ApplicationPages.Privacy);

        }

        public static void NavigateToUploadProgress(this INavigationController<ApplicationPages> controller)
        {
            controller.NavigateTo(ApplicationPages.UploadProgress);
        }
    }
}
