/*
 * Keeps an editable list of folders to synchronize, built from the synchronization path service
 * and exposed to the preferences UI. The stored list is turned into folder view models held in one
 * subject, and the add, drop and remove commands each replace that subject's array with a new one.
 * Each new array is compared with the stored list to raise a modified flag, and Save writes the
 * array back to the service. Adding goes through a length check and a merge that rejects folders
 * nested inside, or containing, folders already listed. On first use, My Pictures can be added
 * automatically.
 */
namespace Bradatro.Presentation.Preferences
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Windows;
    using System.Windows.Input;

    using ApplicationFramework;
    using ApplicationFramework.Extensions;
    using ApplicationFramework.Services;
    using ApplicationFramework.Services.Messaging;
    using ApplicationFramework.Storage;
    using ApplicationFramework.Utils;

    using CommonServiceLocator;

    using Bradatro.Business.Contracts;
    using Bradatro.Business.Extensions;
    using Bradatro.Business.Extensions.Analytics;
    using Bradatro.Business.Services;

    using velneNex.Umbrella;
    using velneNex.Umbrella.Client.Commands;
    using velneNex.Umbrella.Concurrency;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Logging;
    using velneNex.Umbrella.Presentation.Light;
    using velneNex.Umbrella.Presentation.Light.Extensions;

    using LightStorageFolder = ApplicationFramework.Storage.Service.StorageFolder;

    /// <summary>
    /// View model for the preferences page; OnInjected must run before any command or Save is used,
    /// because they all read _folders.
    /// </summary>
    public class SynchronizableFolderViewModel : ViewModelBase
    {        
        /// <summary>
        /// Starts true, so the first-time message shows until ToggleInstructionOverlay sets it or
        /// the service reports folders.
        /// </summary>
        private bool _showFirstTimeMessage = true;
        /// <summary>
        /// Working copy of the folder list, which can differ from what the service has stored until
        /// Save runs; AddItems and RemoveFolderCommand push whole new arrays into it.
        /// </summary>
        private AsyncBehaviorSubject<FolderDescriptorViewModel[]> _folders;
        /// <summary>
        /// Holds one replayed value, so a late subscriber to FolderListModified still gets the
        /// latest flag.
        /// </summary>
        private ReplaySubject<bool> _folderlistModified;
        /// <summary>
        /// Guards the My Pictures "added" analytics event, so that event is logged at most once per
        /// instance.
        /// </summary>
        private bool HasMyPicsFolderBeenAdded;
       
        /// <summary>
        /// Order matters here: the modified flag exists before anything feeds it, and _folders is
        /// built before AutoAddMyPicturesFolder, which calls AddItems and so reads _folders.
        /// </summary>
        protected override void OnInjected()
        {
            base.OnInjected();

            _folderlistModified = new ReplaySubject<bool>(1, ThreadPoolScheduler).DisposeWith(Subscriptions);
            // Seeds false, so FolderListModified has a value before the first comparison
            // completes.
            _folderlistModified.OnNext(false);

            this.ServiceLocator.GetInstance<ISynchronizationPathService>();

            ISynchronizationPathService synchronizationService = this.Services().SynchronizationPathService;
            IObservable<IFolderDescriptor[]> synchronizedFolders = synchronizationService.SynchronizedFolders;
            
            // Each emission of the stored list is passed to the validation service with "_" as the
            // replacement, wrapped into view models, and published through a subject that local
            // edits can also push into.
            _folders = synchronizedFolders
                .AsAsyncValue()
                .Select(
                    items =>
                    {
                        return this.Services().ValidationService.ReplaceIllegalCharacters(items, "_");
                    })
                .Select(items =>
                {
                    return items
                        .Select(i =>
                        {
                            var folderVM = new FolderDescriptorViewModel(i);
                            folderVM.ServiceLocator = this.ServiceLocator;
                            // Wires each row to RemoveFolderCommand, so a row's delete action
                            // removes that exact instance from the list.
                            folderVM.DeleteCommand = RemoveFolderCommand;
                            return folderVM;
                        })
                        .ToArray();
                }).ToSubject(ThreadPoolScheduler).DisposeWith(Subscriptions);

            // Compares the working list with the stored list whenever either emits; CombineLatest
            // waits until both have emitted once, then feeds each result into _folderlistModified.
            _folders.Values
                .ObserveOn(ThreadPoolScheduler)
                .CombineLatest(synchronizedFolders, (localFolders, storedFolders) =>
                {
                    return HaveFoldersChanged(storedFolders, localFolders);
                }).Subscribe(_folderlistModified).DisposeWith(Subscriptions);

            // Runs last because AddItems reads the _folders subject built above.
            this.AutoAddMyPicturesFolder();
        }

        /// <summary>
        /// Returns true when the lists differ. It compares paths only, so
        /// order and the watched and album fields are ignored. For example, with local [A, B] and
        /// stored [A, C], the counts match but only one path is shared, so it returns true.
        /// </summary>
        private static bool HaveFoldersChanged(IEnumerable<IFolderDescriptor> storedFolders, IEnumerable<FolderDescriptorViewModel> localFolders)
        {
            var localFolderPaths = localFolders.Select(folder => folder.Path).ToArray();
            var storedFolderPaths = storedFolders.Select(folder => folder.Path).ToArray();

            var localFolderCount = localFolderPaths.Count();
            var storedFolderCount = storedFolderPaths.Count();

            // Intersect uses default string equality, so paths that differ only in letter case
            // count as different; with local [A, B] and stored [B, A], counts are 2 and the
            // intersection has 2, giving false.
            return localFolderCount != storedFolderCount || localFolderPaths.Intersect(storedFolderPaths).Count() != storedFolderCount;
        }

        /// <summary>
        /// True when the working list no longer matches the stored list by path.
        /// </summary>
        public IObservable<bool> FolderListModified { get { return _folderlistModified; } }

        public IAsyncValueViewModel SynchronizedFolders
        {
            get
            {
                // Exposes the _folders subject to the UI under the key "SynchronizedFolders"; the
                // add and remove commands read its state to enable themselves and call its Fetch
                // when they finish.
                return this.AsyncValueViewModelProvider().Get<FolderDescriptorViewModel[]>("SynchronizedFolders", builder => builder
                    .Execute(() => _folders)
                    .NoCache()
                    .IsEmptyFromEnumerable());
            }
        }

        public bool ShowFirstTimeMessage
        {
            get
            {
                // The service's answer overrides the flag, so the message is hidden whenever
                // folders are stored, whatever ToggleInstructionOverlay last set.
                if (this.HasSynchronizedFolders)
                {
                    return false;
                }

                return this._showFirstTimeMessage;
            }
            set
            {
                this._showFirstTimeMessage = value;
            }
        }

        public bool ShowHowToSaveMessage
        {
            get
            {
                // Asks the service on every read; it raises no change notification of its own.
                return !this.HasSynchronizedFolders;
            }
        }

        public bool HasSynchronizedFolders
        {
            get
            {
                // Reads from the service, not from the unsaved working list in _folders.
                return this.Services().SynchronizationPathService.HasSynchronizedFolders();
            }
        }

        public ICommand AddFolderCommand
        {
            get
            {
                // Disabled at first through StartWith(false), and enabled only once the folder
                // list has completed loading and is not stale; after a run, the callback refetches
                // the list.
                return this.CommandProvider().GetAsync<Unit>("AddFolderCommand", builder => builder
                    .CanExecute(SynchronizedFolders.State.Select(state => state.IsCompleted() && state != AsyncValueDataState.Stale).StartWith(ThreadPoolScheduler, false))
                    .Execute(_ =>
                    {
                        return this.Services().FileSelection.GetFolder()
                            .Trim()
                            .SelectMany(folder => AddItems(folder))
                            .AsAsyncValue()
                            .Performance(logName: "SynchronizableFolderViewModel.AddFolderCommand");
                    })
                    .Callback(SynchronizedFolders.Fetch)
                    .Error(e => { this.Log().Error(e); }));
            }
        }

        public ICommand DropFoldersCommand
        {
            get
            {
                // Takes raw paths, for example from a drag and drop, and adds them through the
                // same AddItems path as the folder picker.
                return this.CommandProvider().GetAsync<string[], Unit>("DropFoldersCommand", builder => builder
                    .CanExecute(storageItemPaths =>
                        {
                            // A null parameter is logged and disables the command rather than
                            // throwing.
                            if (storageItemPaths == null)
                            {
                                this.Log().Error("Preferences Page: DropFoldersCommand received an invalid command parameter type.");
                                return false;
                            }

                            // Enabled if at least one path has no extension; ["C:\Photos",
                            // "a.jpg"] passes because of the first entry.
                            return storageItemPaths.Any(storageItemPath => !Path.HasExtension(storageItemPath));
                        })
                    .Execute(storageItemPaths =>
                        {
                            // Resolves the paths to storage items, then merges them with AddItems.
                            return this.Services()
                                .StorageService.GetItems(storageItemPaths.ToArray())
                                .SelectValue(AddItems);
                        })
                    .Callback(SynchronizedFolders.Fetch)
                    .Error(e => { this.Log().Error(e); }));
            }
        }

        public ICommand RemoveFolderCommand
        {
            get
            {
                // Uses the same enablement rule as AddFolderCommand; the removal is applied to the
                // working list only and is not stored until Save runs.
                return this.CommandProvider().GetAsync<FolderDescriptorViewModel, Unit>("RemoveFolderCommand", builder => builder
                    .CanExecute(SynchronizedFolders.State.Select(state => state.IsCompleted() && state != AsyncValueDataState.Stale).StartWith(ThreadPoolScheduler, false))
                    .Execute(folderToRemove =>
                    {
                        // Removing My Pictures records an opt-out, which AutoAddMyPicturesFolder
                        // checks before adding it again.
                        if (folderToRemove.Path.IsMyPicsFolder())
                        {
                            this.OptOutOfAutoBackupMyPictures();
                        }

                        this.TrackAutoBackupFolderRemoved(new[] { folderToRemove.Path });

                        return _folders
                            .Select(result =>
                            {
                                // Filters with the view model's != operator, not the path comparer
                                // used by Merge.
                                var newList = result.Where(f => f != folderToRemove).ToArray();

                                // Updates the first-time overlay for the new count before the list
                                // is published.
                                ToggleInstructionOverlay(newList);

                                return newList;
                            }).Do(_folders.OnNext, _folders.OnError)
                            .SelectValueUnit();
                    })
                    .Callback(SynchronizedFolders.Fetch)
                    .Error(e => { this.Log().Error(e); }));
            }
        }

        private void OptOutOfAutoBackupMyPictures()
        {
            // Persists the opt-out in the background; failures are only logged, and the
            // subscription is tied to this view model's lifetime.
            this.Services().Settings.SetValue("SynchronizationService.AutoPopulateMyPicturesOptOut", true).Subscribe(Actions<Unit>.Null, e => { this.Log().Error(e); }).DisposeWith(this.Subscriptions);
        }

        /// <summary>
        /// Turns the working view models back into plain descriptors carrying path, watched flag
        /// and album, and hands them to the service; the debug line is written only after the
        /// service call yields.
        /// </summary>
        internal IAsyncValue<Unit> Save()
        {
            var result = _folders
                    .Select(folders =>
                    {
                        return folders
                            .Select(
                            f =>
                                {
                                    return new FolderDescriptor(f.Path, f.IsWatched, f.TargetAlbum);
                                }).ToArray();
                    }).SelectValue(folders =>
                    {
                        return this.Services().SynchronizationPathService.SetSynchronizedFoldersAsync(folders, this.Services().Schedulers);
                    })
                    .Performance(logName: "SynchronizableFolderViewModel.Save");

            return result
                .Do(_ =>
                {
                    this.Log().Debug("Saved preferences");
                }).AsAsyncValue();
        }

        /// <summary>
        /// Removes duplicate inputs by path, keeps only folders that pass the length check, builds
        /// watched view models for them, and merges them into the current list.
        /// </summary>
        public IAsyncValue<Unit> AddItems(params IStorageItem[] foldersToAdd)
        {
            // The comparer matches exact, case-sensitive paths, so "C:\A" and "c:\a" both survive
            // this step.
            IStorageItem[] distinctFolders = foldersToAdd.Distinct(new StorageItemComparer()).ToArray();
            IObservable<FolderDescriptorViewModel[]> newfoldersToAdd = Observable.ToArray(Observable.Select(
                                            Observable.ToObservable(distinctFolders, ThreadPoolScheduler).SelectMany(
                                                folder => this.Services().ValidationService.CheckLength(folder as IStorageFolder).WhereTrue().Select(
                                                    _ => folder)),
                                            (newFolder) =>
                                            {
                                                // New folders start watched, with an album of the
                                                // target album plus "/" plus the folder name; with
                                                // target "Auto" and folder "Pictures" this is
                                                // "Auto/Pictures".
                                                var folder = new FolderDescriptorViewModel(newFolder.Path, true, this.Services().Album.AutoUploadTargetAlbum + "/" + newFolder.Name);
                                                folder.ServiceLocator = this.ServiceLocator;
                                                folder.DeleteCommand = RemoveFolderCommand;
                                                return folder;
                                            })).Do(folders =>
                                            {
                                                // Analytics receive only the folders that passed the
                                                // length check.
                                                TrackAutoBackupFolderAdded(folders.Select(f => f.Path).ToArray());

                                                // With 3 distinct inputs of which 2 pass the check,
                                                // the lengths differ and the user sees the message
                                                // once for the whole batch.
                                                if (folders.Length != distinctFolders.Length)
                                                {
                                                    this.Services().Messaging.Show("The name of one or more of your folders has an unsupported length. Please rename the offending folder(s) before uploading again. Folder names must be between 2 and 50 characters.\n" +
                                                    "Valid characters are letters, numbers, underscore ( _ ), hyphen (-), and space.");
                                                }
                                            });
            // Zip pairs the current list with the single array that ToArray emits after every
            // check has finished, then merges the two.
            return _folders

                .Zip(newfoldersToAdd, (previousFolders, newfoldersToAdd1) =>
                {
                    return Merge(newfoldersToAdd1, previousFolders);
                })
                .Select(result =>
                {
                    if (result.HadConflicts)
                    {
                        // The conflict notice stays for 10 seconds; the non-conflicting folders
                        // are still added.
                        this.Services().Status.SerialStatus(
                            TimeSpan.FromSeconds(10.0),
                            "A conflict occurred because one of the folders added either has or is part of a folder already being monitored.", this.Services().Schedulers);
                    }

                    ToggleInstructionOverlay(result.Folders);

                    return result.Folders;
                }).Do(x => _folders.OnNext(x), _folders.OnError)
                .SelectValueUnit().Performance(logName: "SynchronizableFolderViewModel.AddItems");
        }

        /// <summary>
        /// Keeps a new folder only if no existing folder with a different, non-empty path is its
        /// ancestor or descendant; appending the separator makes "C:\PhotosOld" not count as inside
        /// "C:\Photos", while "C:\Photos\2020" does and is dropped.
        /// </summary>
        private MergeResult Merge(FolderDescriptorViewModel[] source, FolderDescriptorViewModel[] target)
        {
            this.Log().Debug("About to merge the new list of folders with the old list");

            // A new path equal to an existing one, with the same case, is skipped by the overlap
            // test and later removed by Except, so re-adding a listed folder is neither a conflict
            // nor a duplicate; "c:\photos" against "C:\Photos" counts as a conflict, because
            // StartsWith ignores case.
            var nonOverlappingFilesInSource = source.Where(folder => target.Where(f => f.Path.HasValue()).Where(f => f.Path != folder.Path).None(f => (folder.Path + Path.DirectorySeparatorChar)
                .StartsWith(f.Path + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) || (f.Path + Path.DirectorySeparatorChar)
                .StartsWith(folder.Path + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))).ToArray();

            // Existing folders keep their order and the accepted new ones are appended after them.
            var newfoldersToAdd = target
                .Concat(nonOverlappingFilesInSource.Except(target, new FolderDescriptorViewModelComparer())).ToArray();

            this.Log().Debug("Merged the new list of folders with the old list");
            // Only folders dropped for overlapping set the conflict flag; exact duplicates removed
            // by Except do not.
            if (nonOverlappingFilesInSource.Length == source.Length)
            {
                return new MergeResult(newfoldersToAdd);
            }

            return new MergeResult(newfoldersToAdd, hadConflicts: true);
        }

        /// <summary>
        /// Adds My Pictures only when the service reports no folders and no opt-out is recorded;
        /// any exception is logged as a warning, so injection still completes.
        /// </summary>
        private void AutoAddMyPicturesFolder()
        {
            try
            {
                var optedOutAtSomePoint = this.Services().Settings.IsMyPicturesBackupOptedOut();

                if (!this.HasSynchronizedFolders && !optedOutAtSomePoint)
                {
                    var myPictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

                    var schedulers = this.ServiceLocator.GetInstance<ISchedulers>();

                    AddItems(new LightStorageFolder(schedulers, myPictures));
                    // Also sends the same path through DropFoldersCommand, which resolves it
                    // through the storage service and calls AddItems again.
                    this.DropInAutoUploadFolders(new[] { myPictures });
                }
            }
            catch (Exception e)
            {
                this.Log().Warn("Trouble auto-adding MyPictures folder", e);
            }
        }

        /// <summary>
        /// Carries the merged list along with whether any new folder was rejected for overlapping.
        /// </summary>
        class MergeResult
        {

            public MergeResult(FolderDescriptorViewModel[] folders, bool hadConflicts=false)
            {
                this.Folders = folders;
                this.HadConflicts = hadConflicts;
            }

            public FolderDescriptorViewModel[] Folders
            {
                get;
                private set;
            }

            public bool HadConflicts
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Matches view models by exact, case-sensitive path; Merge uses it with Except.
        /// </summary>
        private class FolderDescriptorViewModelComparer : IEqualityComparer<FolderDescriptorViewModel>
        {
            public bool Equals(FolderDescriptorViewModel first, FolderDescriptorViewModel second)
            {
                return first.Path.Equals(second.Path);
            }

            public int GetHashCode(FolderDescriptorViewModel obj)
            {
                return obj.Path.GetHashCode();
            }
        }

        private void ToggleInstructionOverlay(FolderDescriptorViewModel[] autoUploadFolders)
        {
            // Show the instructions if there is only one or zero folders.
            this.ShowFirstTimeMessage = autoUploadFolders.Count() <= 1;
            // The flag is a plain field, so the change notification has to be raised by hand.
            this.OnPropertyChanged("ShowFirstTimeMessage");
        }

        private void DropInAutoUploadFolders(string[] folderPaths)
        {
            // Calls Execute directly, so the paths take the same GetItems and AddItems path as a
            // drop.
            this.DropFoldersCommand.Execute(folderPaths);
        }

        private void TrackAutoBackupFolderAdded(string[] folderPaths)
        {
            // The folder-added event is logged only before the intro flow is done, and it is
            // passed the first-use flag.
            var isFirstUx = !this.Services().Settings.HasGoneThroughIntroFlow();

            if (isFirstUx)
            {
                this.Services().Analytics.LogAutoUploadFolderAdded(isFirstUx);
            }

            // True if any of the paths is the My Pictures folder, not only when a single folder is
            // added.
            var hasSingleMyPicsFoldersBeenAdded = folderPaths.Any(path => path.IsMyPicsFolder());

            // Flipping the field first ensures later additions of My Pictures in this instance log
            // nothing.
            if (hasSingleMyPicsFoldersBeenAdded && !this.HasMyPicsFolderBeenAdded)
            {
                this.HasMyPicsFolderBeenAdded = true;
                this.Services().Analytics.LogAutoUploadMyPicturesFolderAdded();
            }
        }

        private void TrackAutoBackupFolderRemoved(string[] folderPaths)
        {
            var isFirstUx = !this.Services().Settings.HasGoneThroughIntroFlow();

            if (isFirstUx)
            {
            // The general removal event is logged only before the intro flow is done.
            this.Services().Analytics.LogAutoUploadFolderRemoved(isFirstUx);
            }

            // The My Pictures removal event is logged at any time, and carries the first-use flag.
            if (folderPaths.Any(path => path.IsMyPicsFolder()))
            {
                this.Services().Analytics.LogAutoUploadMyPicturesFolderRemoved(isFirstUx);
            }
        }

        /// <summary>
        /// Matches storage items by exact, case-sensitive path; AddItems uses it to remove
        /// duplicate inputs.
        /// </summary>
        private class StorageItemComparer : IEqualityComparer<IStorageItem>
        {
            public bool Equals(IStorageItem first, IStorageItem second)
            {
                return first.Path.Equals(second.Path);
            }

            public int GetHashCode(IStorageItem obj)
            {
                return obj.Path.GetHashCode();
            }
        }
    }
}
