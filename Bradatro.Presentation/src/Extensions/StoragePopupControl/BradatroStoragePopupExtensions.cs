/*
 * Extension methods on the async messaging service that show a storage popup, either a low-storage
 * warning or an out-of-storage alert. The two differ only in titles, text and icon. Each resolves
 * the schedulers from the service locator. It then builds a StoragePopupViewModel on the
 * dispatcher scheduler, so the WPF bitmap images are created there. Finally it shows the popup
 * with ShowAsync and reduces the result to Unit.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reflection;
using System.Windows.Media.Imaging;
using ApplicationFramework.Contracts.Messaging;
using ApplicationFramework.Services.Messaging.StoragePopup;
using CommonServiceLocator;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;

namespace Bradatro.Presentation.Extensions.StoragePopupControl
{
    public static class BradatroStoragePopupExtensions
    {
        /// <summary>
        /// mbAllowed and mbUsed are copied unchanged to the view model, and the actions are passed
        /// to its constructor.
        /// </summary>
        public static IAsyncValue<Unit> ShowStorageWarningPopup(this IAsyncMessagingService service, IServiceLocator serviceLocator, long mbAllowed, long mbUsed, params NamedAction[] actions)
        {
            ISchedulers schedulers = serviceLocator.GetInstance<ISchedulers>();
            return AsyncValue.DeferredStart(() =>
            {
                var vm = new StoragePopupViewModel(actions);
                vm.ServiceLocator = serviceLocator;
                vm.Title = "Bradatro Backup";
                // Icon paths are resolved against the directory of the executing assembly and
                // turned into absolute URIs, so they do not depend on the current working
                // directory.
                vm.TitleIcon = new BitmapImage(new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Assets/Icons/pbcloud_logo.png"), UriKind.Absolute));
                vm.PopupTitle = "Low Storage Alert";
                vm.PopupText = "Get more storage to make room for all your memories.";
                vm.MbAllowed = mbAllowed;
                vm.MbUsed = mbUsed;
                vm.PopupIconSource = new BitmapImage(new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/storagewarning-icon_106x78.png"), UriKind.Absolute));
                return vm;
            }, schedulers.Dispatcher).SelectValue(vm =>
                service.ShowAsync(schedulers, vm)).SelectUnit();
        }

        /// <summary>
        /// Same flow as ShowStorageWarningPopup, with the out-of-storage title, text and icon.
        /// </summary>
        public static IAsyncValue<Unit> ShowStorageAlertPopup(this IAsyncMessagingService service, IServiceLocator serviceLocator, long mbAllowed, long mbUsed, params NamedAction[] actions)
        {
            ISchedulers schedulers = serviceLocator.GetInstance<ISchedulers>();
            return AsyncValue.DeferredStart(() =>
            {
                var vm = new StoragePopupViewModel(actions);
                vm.ServiceLocator = serviceLocator;
                vm.Title = "Bradatro Backup";
                vm.TitleIcon = new BitmapImage(new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Assets/Icons/pbcloud_logo.png"), UriKind.Absolute));
                vm.PopupTitle = "Out of Storage Alert";
                vm.PopupText = "Get more storage to continue uploading all your photos & videos!";
                vm.MbAllowed = mbAllowed;
                vm.MbUsed = mbUsed;
                vm.PopupIconSource = new BitmapImage(new Uri(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Images/storagefull-icon_106x78.png"), UriKind.Absolute));
                return vm;
            }, schedulers.Dispatcher).SelectValue(vm =>
                service.ShowAsync(schedulers, vm)).SelectUnit();
        }
    }
}
