/*
 * Splits a folder that has too many direct subfolders. Its subfolders are grouped by
 * Constants.MaxSubFoldersAllowed. The first group stays under the original folder. Each folder in
 * later groups is rebuilt as a sibling of the original, named "<original>_<subfolder>", with its
 * files re-parented and its nested subfolders recreated recursively beneath it. Apply then puts
 * the resulting folders in place of the original, either in the parent's children or, for a
 * top-level folder, in the job's own items. File synchronizations are rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bradatro.Business.Services.Errors;
using velneNex.Umbrella.Extensions;

namespace Bradatro.Business.Services.Synchronization.Errors.FolderHasTooManyFolders
{
    public class CreatingStringSiblingResolution : IFolderErrorResolution
    {
        public void Apply(FolderSynchronization synchronization, SynchronizationJob job)
        {
            // A top-level folder has no parent whose target album the relocated folders could
            // reuse, so a root path is derived instead. For example, TargetAlbum "Albums/Trips"
            // for folder "Trips" gives "Albums".
            if (synchronization.Parent == null)
            {
                var rootPath = synchronization.TargetAlbum.TrimEnd(synchronization.Name, StringComparison.OrdinalIgnoreCase).TrimEnd("/", StringComparison.OrdinalIgnoreCase);
                // The original is dropped from the job's items; it comes back as the first
                // extracted folder.
                var newChildren = job.SynchronizableItems.ToArray().Except(new[] { synchronization }).Concat(ExtractFoldersToRelocate(synchronization, rootPath));
                job.SetChildren(newChildren);
                return;
            }

            var newChildren2 = synchronization.Parent.Children.Except(new[] { synchronization }).Concat(ExtractFoldersToRelocate(synchronization));
            synchronization.Parent.SetChildren(newChildren2);
        }

        private IEnumerable<FolderSynchronization> ExtractFoldersToRelocate(FolderSynchronization synchronization, string rootTargetAlbum = null)
        {
            return synchronization.Children.OfType<FolderSynchronization>().GroupBy(Constants.MaxSubFoldersAllowed).Select((g, index) => BuildNewFolder(synchronization, index, g, rootTargetAlbum)).SelectMany(x => x).ToArray();
        }

        public void Apply(FileSynchronization synchronization, SynchronizationJob job)
        {
            throw new NotSupportedException();
        }

        private IEnumerable<FolderSynchronization> BuildNewFolder(FolderSynchronization original, int index, IEnumerable<FolderSynchronization> g, string rootTargetAlbum)
        {
            // Group 0 gets the original back with its files plus only this group's subfolders, so
            // later groups are detached from it.
            if (index == 0)
            {
                // We keep the base folder concerned by the error as is (without moving its content).
                original.SetChildren(original.Children.OfType<FileSynchronization>().Cast<ItemSynchronization>().Concat(g).ToArray());

                return new[] { original };
            }

            // folder.Parent.Parent is the original's parent, which makes the relocated folder a
            // sibling of the original. For example, "Trips" and "Rome" give "Trips_Rome".
            return g.ToArray().Select(folder => MoveFolder(folder, folder.Parent.Parent, folder.Parent.Name + "_" + folder.Name, rootTargetAlbum));
        }

        public string Name { get { return "CreatingStringSiblingResolution"; } }

        private FolderSynchronization MoveFolder(FolderSynchronization folder, FolderSynchronization parentFolder, string newFolderName, string rootTargetAlbum = null)
        {
            FolderSynchronization relocatedFolder;
            // Without a parent, the album path is built from the root path, e.g. "Albums" + "/" +
            // "Trips_Rome". With a null root path it becomes "/Trips_Rome".
            relocatedFolder = new FolderSynchronization(parentFolder, parentFolder == null ? (rootTargetAlbum ?? string.Empty) + "/" + newFolderName : parentFolder.TargetAlbum, folder.Source) { Name = newFolderName };
            relocatedFolder.SetPrivacy(folder.Privacy); // Preserve the folder's privacy on the relocated folder.

            var files = folder.Children.OfType<FileSynchronization>();
            var newChildren = files.Any() ? files.Select(file => file.SetParent(relocatedFolder)).ToArray() : new FileSynchronization[0];

            if (parentFolder != null)
            {
                parentFolder.SetChildren(new[] { relocatedFolder }.Concat(parentFolder.Children ?? Enumerable.Empty<ItemSynchronization>()));
            }

            // Nested subfolders keep their own names and are recreated under the relocated folder,
            // passing the same root path down.
            relocatedFolder.SetChildren(newChildren.Cast<ItemSynchronization>().Concat(folder.Children.OfType<FolderSynchronization>().ForEach(subfolder => MoveFolder(subfolder, relocatedFolder, subfolder.Name, rootTargetAlbum))));

            return relocatedFolder;
        }
    }
}
