/*
 * Builds one FolderItemPrivacySettingsViewModel per synchronized folder and rebuilds the list when
 * the folders change. FoldersProperties pairs the folder list with the root album identifier,
 * creates a child for each folder sharing this view model's service locator, and stores the array
 * in _childVms. On the first load, a subscription to folder changes fires only while this page is
 * current and re-fetches FoldersProperties.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ApplicationFramework.Extensions;
using CommonServiceLocator;
using Bradatro.Business.Contracts;
using Bradatro.Business.Services;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;

namespace Bradatro.Presentation.Privacy
{
    public class FoldersPrivaciesViewModel : ViewModelBase
    {
        /// <summary>
        /// Assigning a new Disposable disposes the previous set of child view models, so only the
        /// latest children stay alive; the holder itself is disposed with Subscriptions.
        /// </summary>
        private SerialDisposable _childVms;

        protected override void OnInjected()
        {
            base.OnInjected();
            _childVms = new SerialDisposable().DisposeWith(Subscriptions);
        }

        protected override void OnLoaded(bool firstLoad)
        {
            base.OnLoaded(firstLoad);
            // The refresh subscription is created once; later loads return here so no duplicate
            // subscriptions pile up.
            if (!firstLoad)
            {
                return;
            }

            this.Services().SynchronizationPathService.SynchronizedFolders
                .CombineIsOnPage(this)
                .Skip(1)
                .DistinctUntilChanged(new ElementWiseFolderDescriptorsComparer())
                .Do(_ => FoldersProperties.Fetch.Execute(null))
                .Subscribe(_ => { }, e => this.Log().Warn("Could not refresh the folders", e))
                .DisposeWith(Subscriptions);
        }

        public IAsyncValueViewModel FoldersProperties
        {
            get
            {
                // Zip pairs each folder list with the matching emission of the root album
                // identifier, one to one in arrival order.
                return this.AsyncValueViewModelProvider()
                    .Get<FolderItemPrivacySettingsViewModel[]>("FoldersProperties", b => b.Execute(() => this.Services().SynchronizationPathService.SynchronizedFolders.Zip(this.Services().Album.GetRootAlbumIdentifier(), (folders, rootAlbum) => folders.Select(folder =>
                                {
                                    var vm = new FolderItemPrivacySettingsViewModel(rootAlbum, folder);
                                    vm.ServiceLocator = ServiceLocator;

                                    return vm;
                                }).ToArray()).Do(vms=> _childVms.Disposable = new CompositeDisposable(vms.Cast<IDisposable>())).SubscribeOn(ThreadPoolScheduler).AsAsyncValue()).NoCache().IsEmptyFromEnumerable());
            }
        }

    }
}
