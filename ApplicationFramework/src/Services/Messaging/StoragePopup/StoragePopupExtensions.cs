/*
 * Registers the storage popup with the async messaging service and shows it. ShowStoragePopup
 * builds a StoragePopupViewModel on the dispatcher, hands it to the service's ShowAsync, and
 * reduces the outcome to Unit. RegisterStoragePopup pairs that view model type with
 * StoragePopupControl for display.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Windows;
using ApplicationFramework.Contracts.Messaging;
using velneNex.Umbrella;
using CommonServiceLocator;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Presentation;
using Unit = System.Reactive.Unit;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Presentation.Light;

namespace ApplicationFramework.Services.Messaging.StoragePopup
{
  public static class StoragePopupExtensions
  {
    public static IAsyncMessagingService RegisterStoragePopup(this IAsyncMessagingService service)
    {
      // Passes the view model's Completed and Canceled members as the service's two selectors, and
      // returns the service so calls can be chained.
      service.Register<StoragePopupViewModel, StoragePopupControl>(vm => vm.Completed, vm => vm.Canceled);
      return service;
    }

    /// <summary>
    /// The values, in megabytes, are stored in the MbAllowed and MbUsed properties as given.
    /// </summary>
    public static IAsyncValue<Unit> ShowStoragePopup(this IAsyncMessagingService service, IServiceLocator serviceLocator, string popupTitle, string popupText, long mbAllowed, long mbUsed, string popupIcon, params NamedAction[] actions)
    {
      // The dispatcher scheduler resolved here is used both to build the view model and to show
      // it.
      var schedulers = serviceLocator.GetInstance<ISchedulers>();

      return AsyncValue.DeferredStart(() =>
          {
            // Built on the dispatcher because the BitmapImage icons are WPF objects. Both icon
            // paths are made absolute by joining them to the executing assembly's folder, so
            // popupIcon must be relative to that folder, e.g. Assets/x.png. Title is fixed, and
            // popupTitle goes to PopupTitle.
            return new StoragePopupViewModel(actions)
                       {
                         ServiceLocator = serviceLocator,
                         Title = "Bradatro Backup",
                         TitleIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Assets/Icons/privevio_logo.png"), UriKind.Absolute)),
                         PopupTitle = popupTitle,
                         PopupText = popupText,
                         MbAllowed = mbAllowed,
                         MbUsed = mbUsed,
                         PopupIconSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), popupIcon), UriKind.Absolute)),
                       };
          }, schedulers.Dispatcher)
          .SelectValue(vm => service.ShowAsync(schedulers, vm))
          .SelectUnit()
        ;
    }
  }
}
