/*
 * Resolves a folder tree that goes past five album levels by pulling deep subfolders up as flat
 * siblings whose names join their former lineage with underscores. Apply works out how many levels
 * remain below the folder's target album and picks the folders at that level with
 * GetChildsOfLevel. GetRelocatedFolders then rebuilds each picked folder with its whole subtree
 * and moves the files onto the new folder objects. The rebuilt folders are attached either to the
 * grandparent or, when only one level remains, to the job's top-level items, and the old parents
 * are cut back to their files.
 */
using ApplicationFramework;
using ApplicationFramework.Extensions;
using ApplicationFramework.Storage;
using velneNex.Umbrella.Extensions;
using Bradatro.Business.Services.Errors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Bradatro.Business.Services.Synchronization.Errors.FolderTooDeep
{
    public class CreateSiblingResolution : IFolderErrorResolution
    {
        private const int MaxFolderDepth = 5;

        #region IFolderErrorResolution Members

        public void Apply(FolderSynchronization synchronization, SynchronizationJob job)
        {
            // Levels still allowed, counting the folder itself: for target album "a/b/c" the depth
            // is 3, giving 5 - 3 + 1 = 3; at depth 6 the result is 0 and Apply throws.
            int depthLeftUntilMax = MaxFolderDepth - GetTargetAlbumDepth(synchronization.TargetAlbum) + 1;
            if (depthLeftUntilMax <= 0)
            {
                throw new System.Exception("Album depth has been exceeded.");
            }

            // At depth 5 the direct child folders cannot nest any further, so they are rebuilt as
            // root folders with no parent and handed to the job instead of to another folder.
            if (depthLeftUntilMax == 1) // Only restructure one level
            {
                var childFolders = synchronization.Children.OfType<FolderSynchronization>().ToArray();
                var fileSynchronization = synchronization.Children.OfType<FileSynchronization>();
                // Each child is relocated with no new parent, so its name carries the full
                // ancestor chain; the root album passed in is the target album after TrimEnd is
                // applied with the folder's Name and then with "/".
                var restructuredFolders = childFolders.SelectMany(f =>GetRelocatedFolders(f, null, f.Name, synchronization.TargetAlbum.TrimEnd(synchronization.Name,StringComparison.OrdinalIgnoreCase).TrimEnd("/",StringComparison.OrdinalIgnoreCase))).ToArray();
                // The folder keeps only its files; its subfolders live on as the job-level items
                // appended on the next line.
                synchronization.SetChildren(fileSynchronization);
                job.SetChildren(job.SynchronizableItems.Concat(restructuredFolders).ToArray());
            }
            else // Restructure the child level (level above folder's targetAlbum path that is too deep).
            {
                // Level 0 is this folder itself, so with 3 levels left this selects
                // great-grandchildren, which are rebuilt under their own grandparents.
                var foldersToRestructure = GetChildsOfLevel(synchronization, depthLeftUntilMax);

                // Restructure them (recreate them as siblings to their parent).
                foldersToRestructure.ForEach(f =>
                {
                    var newParent = f.Parent.Parent;
                    var newSiblings = GetRelocatedFolders(f, newParent, f.Name).ToArray();
                    // The new siblings are placed ahead of the grandparent's existing children,
                    // which pass through Safe before the concatenation.
                    newParent.SetChildren(newSiblings.Concat(newParent.Children.Safe()).ToArray());
                });

                // After restructuring, remove the old, unused children.
                foldersToRestructure.ForEach(folder =>
                {
                    // Keeping only FileSynchronization children drops every relocated folder,
                    // whose copies were already added to the grandparent in the loop above.
                    folder.Parent.SetChildren(folder.Parent.Children.OfType<FileSynchronization>());
                });
            }
        }

        public string Name
        {
            get { return "CreateSiblings"; }
        }

        #endregion

        private FolderSynchronization[] GetChildsOfLevel(FolderSynchronization firstLevel, int targetLevel)
        {
            // Lists (level, folder) pairs breadth-first, with firstLevel at 0, and returns only
            // the folders at exactly targetLevel; for example, targetLevel 2 yields the
            // grandchildren.
            return GetChildsWithLevel(new[] { firstLevel }, 0)
                .TakeWhile(t => t.Item1 <= targetLevel)
                .Where(t => t.Item1 == targetLevel)
                .Select(t => t.Item2)
                .ToArray();
        }

        private IEnumerable<Tuple<int, FolderSynchronization>> GetChildsWithLevel(FolderSynchronization[] currentLevelFolders, int currentLevel)
        {
            // Recursion ends when a level has no subfolders.
            if (!currentLevelFolders.Any())
            {
                return Enumerable.Empty<Tuple<int, FolderSynchronization>>();
            }

            return currentLevelFolders
                .Select(folder => new Tuple<int, FolderSynchronization>(currentLevel, folder))
                .Concat(GetChildsWithLevel(currentLevelFolders
                    .SelectMany(f => f.Children.OfType<FolderSynchronization>()).ToArray(), currentLevel + 1));
        }

        /// <summary>
        /// Recursively relocates a folder and its subfolders under the new parent.
        /// </summary>
        private IEnumerable<FolderSynchronization> GetRelocatedFolders(FolderSynchronization folder, 
            FolderSynchronization newParentFolder, 
            string newFolderName,
            string rootTargetAlbum = null)
        {
            // Ancestor names from the folder's parent up to, but not including, the new parent,
            // reversed to run top-down; with a null new parent the chain runs to the root, because
            // FoldersAreIdentical matches null only with null.
            var newParentLineage = folder.Parent.Traverse(f => f.Parent)
                .TakeWhile(f => !FoldersAreIdentical(f, newParentFolder))
                .Reverse().Select(f => f.Name);
            // Example: under new parent P, moving C from P/A/B/C gives lineage A, B and the name
            // A_B_C, which is then cut to at most 50 characters.
            var joinedLineage = string.Join("_", newParentLineage) + "_" + newFolderName;
            joinedLineage = joinedLineage.Substring(0, Math.Min(50, joinedLineage.Length));
            var relocatedFolder = new FolderSynchronization(
                    newParentFolder,
                    newParentFolder == null ? (rootTargetAlbum ?? string.Empty) + "/" + joinedLineage : newParentFolder.TargetAlbum,
                    folder.Source)
                {
                    Name = joinedLineage
                };

            var files = folder.Children.OfType<FileSynchronization>().ToArray();
            // Files are reparented onto the rebuilt folder and become its only children;
            // subfolders are not attached as children but are yielded below as further siblings.
            var restructureChildren = files.Safe()
                .Select(file => file.SetParent(relocatedFolder)).ToArray();

            relocatedFolder.SetChildren(restructureChildren);
            relocatedFolder.SetPrivacy(folder.Privacy);
            // The rebuilt folder is yielded before its descendants, so results come parent first,
            // depth first.
            yield return relocatedFolder;

            foreach (var childFolder in folder.Children.OfType<FolderSynchronization>())
            {
                // Descendants keep the same new parent and root album, so the whole subtree ends
                // up flat at one level.
                foreach (var f in GetRelocatedFolders(childFolder, newParentFolder, childFolder.Name, rootTargetAlbum))
                {
                    yield return f;
                }
            }
        }

        private bool FoldersAreIdentical(FolderSynchronization first, FolderSynchronization second)
        {
            // Two nulls match; null never matches a folder.
            if (first == null || second == null)
            {
                return first == second;
            }

            // A first folder with a Source is matched by Source.Path; without one, the full
            // root-to-folder name chains are compared and the second folder's Source is ignored.
            if (first.Source != null)
            {
                return second.Source != null && first.Source.Path == second.Source.Path;
            }

            var firstArr = first.Traverse(f => f.Parent).Reverse().Select(f => f.Name);
            var secondArr = second.Traverse(f => f.Parent).Reverse().Select(f => f.Name);
            return firstArr.SequenceEqual(secondArr);
        }

        private int GetTargetAlbumDepth(string targetAlbum)
        {
            // Counts non-empty segments, so "/a//b/" has depth 2 and an empty album has depth 0.
            var splitByDelimiter = targetAlbum.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return splitByDelimiter.Length;
        }
    }
}
