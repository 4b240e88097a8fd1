using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using velneNex.Umbrella.Extensions;

namespace Bradatro.Business.Services.Errors.FolderTooBig
{
    // Split massive folders into multiple ordered sibling folders with the folder name incremented by 1
    public class CreateIntegerSiblingsResolution : IFolderErrorResolution
    {
        /// <summary>
        /// Chooses among three layouts: a scanning root with no parent and no source, an upload
        /// folder with a source but no parent, and a nested folder that is replaced inside its
        /// parent.
        /// </summary>
        public void Apply(FolderSynchronization synchronization, SynchronizationJob job)
        {
            // A scanning folder is the parent of the FolderSynchronization entity
            if (synchronization.Parent == null && synchronization.Source == null)
            {
                var nonFileChildren = synchronization.Children.Except(synchronization.Children.OfType<FileSynchronization>());
                // GroupBy(2500) here is the Umbrella extension that cuts the file list into blocks
                // of at most 2500, so 6000 files give blocks of 2500, 2500 and 1000.
                var blocks = synchronization.Children.OfType<FileSynchronization>().GroupBy(Constants.MaxMediaItemsInFolder);
                // Index starts at 1 here, so every new album gets a numeric suffix, e.g. "Trip_1",
                // "Trip_2", "Trip_3".
                var newFolderSynchronizations = blocks.Select((g, index) =>
                {
                    return BuildNewFolder(synchronization, index + 1, g);
                }).ToArray();
                // Non-file children such as subfolders stay in place, and the new folders follow
                // them.
                var allItems = nonFileChildren.Concat(newFolderSynchronizations);

                synchronization.SetChildren(allItems);
                return;
            }

            // An upload folder is the header of the file list synced from one folder, we have to
            // move its files into sibling folders (with the same name)
            if (synchronization.Parent == null)
            {
                var nonFileChildren = synchronization.Children.Except(synchronization.Children.OfType<FileSynchronization>());
                var blocks = synchronization.Children.OfType<FileSynchronization>().GroupBy(Constants.MaxMediaItemsInFolder);
                // The first block keeps the original album name and source folder; later blocks
                // get "_1", "_2" and so on, and no source.
                var addedUploadFolders = blocks.Select((files, index) => MoveFolder(files.ToArray(), synchronization, index)).ToArray();
                var newUploadFolders = nonFileChildren.Concat(addedUploadFolders);
                // The original upload folder is taken out of the job's root items, and the new
                // folders are added at the end.
                var rootChildren = job.SynchronizableItems.ToList().Except(new[]{synchronization}).Concat(newUploadFolders);

                job.SetChildren(rootChildren);
                return;
            }

            // Like a scanning folder but not the top parent: we simply increment the folder id of
            // get a new sibling folder.
            var nonFileChildren2 = synchronization.Children.Except(synchronization.Children.OfType<FileSynchronization>());
            var blocks2 = synchronization.Children.OfType<FileSynchronization>().GroupBy(Constants.MaxMediaItemsInFolder);
            var newChildren2 = blocks2.Select((g, index) =>
            {
                // Index starts at 0 here, so the first block keeps the plain name and later blocks
                // become "Name_1", "Name_2".
                return BuildNewFolder(synchronization, index, g);
            }).ToArray();
            var allItems2 = nonFileChildren2.Concat(newChildren2);

            // The original folder is taken out of the parent's children, the parent's other
            // children are kept, and the new items are added at the end.
            synchronization.Parent.SetChildren(synchronization.Parent.Children.Except(new[]{synchronization}).Concat(allItems2));
        }

        private static FolderSynchronization BuildNewFolder(FolderSynchronization original, int index, IEnumerable<FileSynchronization> g)
        {
            var name = "";
            string targetAlbum;
            // With no name, the album is named from the current local time plus the index, and the
            // folder's Name stays empty.
            if (original.Name.IsNullOrEmpty())
            {
                // Use an incremental folder name like "upload_20120131-0635PM_3" instead of an empty name
                targetAlbum = "/upload_" + "{0:yyyyMMdd-hhmmtt}".InvariantCultureFormat(DateTime.Now) + "_" + index.ToString(CultureInfo.CurrentCulture);
            }
            else
            {
                name = original.Name + (index > 0 ? "_" + index.ToString(CultureInfo.CurrentCulture) : string.Empty);
                targetAlbum = original.TargetAlbum;
            }

            // The new folder takes the original's parent and has no source folder.
            var sync = new FolderSynchronization(original.Parent, targetAlbum, null)
            {
                Name = name,
            };
            // SetParent returns clones, so the original file entries still point to the old
            // folder.
            sync.SetChildren(g.ToArray().Select(child => child.SetParent(sync)).ToArray());
            // Privacy is set after the children are assigned so that it also reaches child
            // folders.
            sync.SetPrivacy(original.Privacy);

            return sync;
        }

        /// <summary>
        /// This is the key used to identify this resolution.
        /// </summary>
        public string Name
        {
            get
            {
                return "CreateIntegerSiblings";
            }
        }

        private FolderSynchronization MoveFolder(FileSynchronization[] files, FolderSynchronization originalSource, int index)
        {
            var albumName = originalSource.TargetAlbum;
            if (index > 0)
            {
                albumName += "_" + index.ToString(CultureInfo.CurrentCulture);
            }
            var parentFolder = new FolderSynchronization(null, albumName, index == 0 ? originalSource.Source : null);
            parentFolder.SetPrivacy(originalSource.Privacy);
            // An empty block gives an empty child array, so Children is never null.
            var fileSyncs = files.Any() ? files.Select(file => file.SetParent(parentFolder)).ToArray() : new FileSynchronization[0];
            parentFolder.SetChildren(fileSyncs);

            return parentFolder;
        }
    }
}
