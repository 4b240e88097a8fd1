/*
 * Turns a selection of storage files and folders into one SynchronizationJob. Folders are walked
 * recursively for their files, which are deduplicated by path and filtered. The files are then
 * arranged into a tree of FolderSynchronization nodes that mirrors where each file sits under the
 * configured base folders. Folder descriptors map disk paths to target albums, and selected
 * folders outside every base folder get extra descriptors under the default folder. The tree is
 * built deferred on the thread pool, and privacy settings are copied onto matching top-level
 * folders before the job is emitted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using ApplicationFramework.Extensions;
using ApplicationFramework.Storage;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services;
using velneNex.Umbrella.Services.Diagnostics;
using Bradatro.Business.Contracts;
using Bradatro.Business.Services.Errors;
using Bradatro.Business.Contracts.Synchronization;
using Bradatro.Business.Services.Synchronization.Errors.FilePathTooLong;

namespace Bradatro.Business.Services
{
    internal class SynchronizationJobBuilder
    {
        /// <summary>
        /// Resolves disk paths to IStorageFolder instances for the folder nodes; the first emitted
        /// folder is taken, blocking until it arrives.
        /// </summary>
        private readonly IStorageService _storageService;     
        /// <summary>
        /// Called once on the whole file set in BuildJob and again per folder level in AutoUpload
        /// mode.
        /// </summary>
        private readonly IFileSynchronizationFilterService _fileSynchronizationFilterService;

        private readonly ISchedulers _schedulers;

        public SynchronizationJobBuilder(
            ISchedulers schedulers,
            IStorageService storageService,
            IFileSynchronizationFilterService fileSynchronizationFilterService
            )
        {
            _storageService = storageService;
            _fileSynchronizationFilterService = fileSynchronizationFilterService;
            _schedulers = schedulers;
        }

        /// <summary>
        /// Produces at most one job per emission of the filter service, because every discovered
        /// file is first collected into a single buffer.
        /// </summary>
        public IObservable<SynchronizationJob> BuildJob(IEnumerable<IFolderDescriptor> baseFolders, IFolderDescriptor defaultFolder, IEnumerable<IStorageItem> items, IScheduler scheduler, Constants.UploadMode mode = Constants.UploadMode.AutoUpload, IEnumerable<FolderSynchronization> folderPrivacies = null)
        {
            // Materialized so the same selection feeds both the file walk and the orphan-folder
            // detection in BuildBaseFolders without enumerating the source twice.
            var storageItems = items.ToList();
            // Pipeline order: expand folders into files, drop duplicate source paths, log
            // progress, gather everything into one array once the walk completes, filter
            // unsupported files, build the tree, apply privacies, wrap in a job.
            return storageItems
                .ToObservable(scheduler)
                .SelectMany(item => this.FindItems(item, scheduler))
                .Distinct(a => a.Source.Path)
                .Select((a, counter) =>
                {
                    // The counter is the zero-based index, so lines are logged for items 0, 100,
                    // 200 and so on.
                    if (counter % 100 == 0)
                        this.Log().Debug("Processed {0} files".InvariantCultureFormat(counter));
                    return a;
                })
                .Buffer(Int32.MaxValue)
                .SelectMany(files => this._fileSynchronizationFilterService.FilterUnsupportedTasks(files.ToArray()))
                .SelectMany(r =>
                    BuildGraph(BuildBaseFolders(baseFolders, defaultFolder, storageItems), mode, r)
                )
                .Do(r => this.SetFolderPrivacies(r, folderPrivacies))
                .Select(r => new SynchronizationJob(r.SynchronizableItems, r.UnsynchronizableItems) { JobUploadMode = mode })
                .Performance("SynchronizationJobBuilder.BuildJob")
            ;
        }

        /// <summary>
        /// Only the items directly in SynchronizableItems are examined, which are the root folders
        /// from BuildGraph, not their nested children.
        /// </summary>
        private void SetFolderPrivacies(BuildGraphResponse buildGraphResponse, IEnumerable<FolderSynchronization> folderPrivacies)
        {
            if (folderPrivacies == null)
                return;
            buildGraphResponse.SynchronizableItems.OfType<FolderSynchronization>().Where(folder => folder.Source != null).ForEach(ProcessFolder);

            void ProcessFolder(FolderSynchronization folder)
            {
                // Matching uses exact, case-sensitive path equality, and the first matching entry
                // wins.
                var privacy = folderPrivacies.Where(folderInfo => folderInfo.Source.Path == folder.Source.Path).Select(folderInfo => folderInfo.Privacy).FirstOrDefault();
                if (privacy != null)
                    folder.SetPrivacy(privacy);
            }
        }

        /// <summary>
        /// Without a default folder the descriptors are returned unchanged; with one, the result is
        /// a lazy concatenation that is re-evaluated each time it is enumerated.
        /// </summary>
        private IEnumerable<IFolderDescriptor> BuildBaseFolders(IEnumerable<IFolderDescriptor> baseFolders, IFolderDescriptor defaultFolder, IEnumerable<IStorageItem> items)
        {
            using (Performance.Measure("SynchronisationJobBuilder.BuildBaseFolders"))
            {
                if (defaultFolder != null)
                {
                    // A separator is appended to both sides before the case-insensitive prefix
                    // test, so C:\Photos does not claim C:\Photos2; base folders without a path
                    // are ignored here.
                    var orphanedFolders = items.OfType<IStorageFolder>().Select(item => new { item = item, isOrphan = baseFolders.Where(f => f.Path.HasValue()).None(f => (item.Path + Path.DirectorySeparatorChar).StartsWith(f.Path + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) }).Where(a => a.isOrphan)
                                              .Select(a => defaultFolder.Set(a.item.Path, defaultFolder.TargetAlbum + "/" + Path.GetFileName(a.item.Path), null))
                                              .ToArray();
                    baseFolders = baseFolders.Concat(orphanedFolders).Concat(new[] { defaultFolder });
                }

                return baseFolders;
            }
        }

        /// <summary>
        /// Runs once subscribed, on the thread pool, and returns the root folder nodes together
        /// with errors for files whose directory could not be computed.
        /// </summary>
        private IAsyncValue<BuildGraphResponse> BuildGraph(IEnumerable<IFolderDescriptor> baseFolders, Constants.UploadMode mode, FileSynchronization[] items)
        {

            return AsyncValue
                .DeferredStart(() =>
                {
                    var unsynchronizableItems = new List<SynchronizationError>();
                    // Each distinct directory is paired with its album path, split on backslashes;
                    // C:\Photos\2020\Summer under base C:\Photos gives album \Photos\2020\Summer
                    // and Parts ["", "Photos", "2020", "Summer"], so Parts[1] is the base folder
                    // name and depth counts from there.
                    var folders = items
                        .Select(f =>
                        {
                            try
                            {
                                return Path.GetDirectoryName(f.Source.Path);
                            }
                            catch (PathTooLongException)
                            {
                                // The file stays in items but is reported as an ignorable error,
                                // and its null directory is passed on to the folder list.
                                unsynchronizableItems.Add(new FileSynchronizationError(new FilePathTooLongErrorDefinition(), f) {CanBeIgnored = true});
                                return null;
                            }
                        }).Distinct().Trim().OrderBy(d => d).Select(f => new { Album = GetAlbumPath(baseFolders, f), Path = f }).Select(
                            d => new { Parts = d.Album.Split('\\'), d.Album, d.Path }).ToArray();

                    // Declared before assignment so the lambda can call itself for each nested
                    // folder level.
                    Func<FolderSynchronization, string, int, ItemSynchronization[]> buildFolder = null;
                    buildFolder = (parent, sourcePath, depth) =>
                    {
                        // For \Photos this gives Photos\; for the unmatched album \ it gives an
                        // empty string, which selects the folders with no path instead.
                        var relativeSourcePath = (sourcePath + '\\').TrimStart('\\');
                        var innerfolders = (relativeSourcePath.HasValue()
                                                ? folders
                                                      .Where(f => f.Path != parent.Source.Path)
                                                      .Where(
                                                          f =>
                                                          (f.Album + '\\').TrimStart('\\')
                                                                                                 .StartsWith(
                                                                                                     relativeSourcePath))
                                                : folders.Where(f => !f.Path.HasValue())).ToArray();
                        // The longest Parts length among folders under this node decides whether
                        // any deeper level exists.
                        var maxDepth = innerfolders.Any() ? innerfolders.Max(p => p.Parts.Length) : 0;
                        // Files are attached to this node only when their directory maps to
                        // exactly this album path and their full path is shorter than the
                        // configured maximum.
                        var children = items
                            .Where(i => i.Source.Path.Length < Constants.MaxFilePathLength)
                            .Where(i => GetAlbumPath(baseFolders, Path.GetDirectoryName(i.Source.Path)) == sourcePath)
                            .Select(i => i.SetParent(parent))
                            .Cast<ItemSynchronization>()
                            .ToArray();
                        if (mode == Constants.UploadMode.AutoUpload)
                        {
                            children = _fileSynchronizationFilterService.FilterEnqueuedAndUnsupportedTasks(children.Cast<FileSynchronization>().ToArray()).First();
                        }
                        
                        // If no folder reaches this depth, the node holds only its files.
                        if (maxDepth < depth)
                            return children;

                        // Folders are grouped by their first depth+1 parts, so at depth 2 under
                        // \Photos, C:\Photos\2020 and C:\Photos\2020\Summer both fall into group
                        // \Photos\2020, which becomes one child node; the parent's own folder is
                        // excluded when it has a source.
                        var depthFolders = (parent.Source != null
                            ? folders.Where(f => f.Path != parent.Source.Path && (f.Album + '\\').TrimStart('\\').StartsWith(relativeSourcePath)).GroupBy(f => string.Join(@"\", f.Parts.Take(depth + 1))).ToArray()
                            : folders.Where(f => (f.Album + '\\').TrimStart('\\').StartsWith(relativeSourcePath)).GroupBy(f => string.Join(@"\", f.Parts.Take(depth + 1))).ToArray());
                        // The group key is mapped back to a disk path by cutting the first
                        // member's path after the last occurrence of the key: key \Photos\2020 in
                        // C:\Photos\2020\Summer gives C:\Photos\2020.
                        var result =
                            depthFolders
                                .Select(depthFolder => new {
                                    depthFolder,
                                    actualPath = depthFolder.Key == @"\" 
                                            ? GetTargetAlbumRoot(baseFolders, depthFolder.First().Path).Path
                                            : depthFolder.First().Path.Substring(0, depthFolder.First().Path.LastIndexOf(depthFolder.Key.Replace('\\', Path.DirectorySeparatorChar)) + depthFolder.Key.Length)
                                })
                                .Select(a => new { a.depthFolder, a.actualPath, targetAlbum = GetTargetAlbumRoot(baseFolders, a.actualPath).TargetAlbum })
                                .Select(a => new { a.depthFolder, a.actualPath, a.targetAlbum, folderSync = new FolderSynchronization(parent, a.targetAlbum, _storageService.GetFolder(a.actualPath).First()) })
                                .Select(a => new { a.depthFolder, a.actualPath, a.targetAlbum, a.folderSync, children = buildFolder(a.folderSync, a.depthFolder.Key, depth + 1) })
                                .Select(a => a.folderSync.SetChildren(a.children))
                                .ToArray();
                        // Subfolder nodes come before the files of this node.
                        return result.Concat(children).ToArray();
                    };
                    // Top-level grouping uses the base folder name from Parts[1]; each group
                    // becomes a parentless root whose children are built starting at depth 2.
                    var rootItems = folders
                        .GroupBy(f => f.Parts[1])
                        .Select(f =>
                        {
                            var path = f.First().Path;
                            var baseFolder = GetTargetAlbumRoot(baseFolders, path);
                            IStorageFolder relatedStorageFolder=null;
                            // A descriptor without a path has no storage folder, so such a root
                            // gets a null source.
                            if (baseFolder.Path.HasValue())
                            {
                                relatedStorageFolder =
                                    _storageService.GetFolder(baseFolder.Path).First();
                            }
                            var root = new FolderSynchronization(null, baseFolder.TargetAlbum,relatedStorageFolder);
                            var parts = buildFolder(root, @"\" + f.Key,2);
                            return root.SetChildren(parts);
                        })
                    .OfType<ItemSynchronization>()
                    .ToArray();
                    return new BuildGraphResponse(rootItems, unsynchronizableItems);
                }, _schedulers.ThreadPool)
                 .Performance("SynchronizationJobBuilder.BuildGraph");
        }

        /// <summary>
        /// Picks the base folder containing the path; because SingleOrDefault is used, more than
        /// one containing base folder raises an exception. With none, the first path-less
        /// descriptor is used, and if that is also missing an InvalidOperationException names the
        /// path.
        /// </summary>
        private IFolderDescriptor GetTargetAlbumRoot(IEnumerable<IFolderDescriptor> baseFolders, string path)
        {
            using (Performance.Measure("SynchronizationJobBuilder.GetAlbumRoot"))
            {
                var foundDescriptors = baseFolders.Where(folder => folder.Path.HasValue()).Where(folder => (path + Path.DirectorySeparatorChar).StartsWith((folder.Path + Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase));
                var descriptor = foundDescriptors.SingleOrDefault() ?? baseFolders.FirstOrDefault(f => f.Path.IsNullOrEmpty());

                if (descriptor == null)
                    throw new InvalidOperationException("Unable to find folder descriptor for [{0}]".InvariantCultureFormat(path));
        
                return descriptor;
            }
        }

        /// <summary>
        /// Maps a disk directory to a backslash album path rooted at the leaf name of the longest
        /// containing base folder, for example C:\Photos\2020 under C:\Photos gives \Photos\2020; a
        /// directory outside every base folder maps to \.
        /// </summary>
        private string GetAlbumPath(IEnumerable<IFolderDescriptor> baseFolders, string path)
        {
            using (Performance.Measure("SynchronizationJobBuilder.GetAlbumPath"))
            {
                if (
                    baseFolders.Where(f => f.Path.HasValue())
                        .None(f => (path + Path.DirectorySeparatorChar).StartsWith((f.Path + Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase)))
                    return @"\";

                var realBaseFolderPath = baseFolders.Where(f => f.Path.HasValue()).Select(f => f.Path)
                    .Where(f => (path + Path.DirectorySeparatorChar).StartsWith((f + Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(s => s.Length).FirstOrDefault();
                // The base path is stripped, leading separators trimmed and platform separators
                // converted, so the album form is the same on every platform.
                var subfolderPath = path.Replace(realBaseFolderPath, "").TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\');

                return @"\" + Path.GetFileName(realBaseFolderPath) +
                                          (subfolderPath.HasValue() ? @"\" + subfolderPath : string.Empty);
            }
        }

        /// <summary>
        /// Each emitted file has a null parent; the parent is assigned later in BuildGraph.
        /// </summary>
        private IObservable<FileSynchronization> FindItems(IStorageItem item, IScheduler scheduler)
        {
            if (item is IStorageFile)
                return Observable.Return(new FileSynchronization(null, (IStorageFile)item), _schedulers.ThreadPool);

            if (item is IStorageFolder)
            {
                var folder = item as IStorageFolder;
                // Concat subscribes to the subfolder walk first, so files from nested folders are
                // emitted before this folder's own files.
                return Observable.Concat(
                            folder.GetFolders(scheduler).SelectMany(child => FindItems(child, scheduler)),
                            folder.GetFiles(scheduler).Select(f => new FileSynchronization(null, f))
                ).Performance("SynchronizationJobBuilder.FindItems");
            }

            // Only files and folders are handled; any other storage item type fails the whole job.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Carries BuildGraph's result to the privacy and job steps; the error list defaults to
        /// null when not supplied.
        /// </summary>
        private class BuildGraphResponse
        {
            public BuildGraphResponse(IEnumerable<ItemSynchronization> synchronizableItems, IEnumerable<SynchronizationError> unsynchronizableItems = null)
            {
                SynchronizableItems = synchronizableItems;
                UnsynchronizableItems = unsynchronizableItems;
            }

            public IEnumerable<ItemSynchronization> SynchronizableItems { get; private set; }
            public IEnumerable<SynchronizationError> UnsynchronizableItems { get; private set; }
        }
    }
}
