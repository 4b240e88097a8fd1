/*
 * Resolves an over-deep folder tree by moving files out of folders beyond the allowed level into
 * their parent, with the removed folder path written into each file name using underscores. Apply
 * computes the remaining levels from the target album depth and selects the folders at that level.
 * It runs MoveAndRenameFiles on each selected folder to gather files from it and all its
 * subfolders into the parent. Only after that does it strip those folders from their parents.
 */
using ApplicationFramework;
using ApplicationFramework.Extensions;
using ApplicationFramework.Storage;
using velneNex.Umbrella.Extensions;
using Bradatro.Business.Services.Errors;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bradatro.Business.Services.Synchronization.Errors.FolderTooDeep
{
    public class FlattenIntoParent : IFolderErrorResolution
    {
        private const int MaxFolderDepth = 5;

        #region IFolderErrorResolution Members

        public void Apply(FolderSynchronization synchronization, SynchronizationJob job)
        {
            // Target album "a/b/c/d" (depth 4) leaves 5 - 4 + 1 = 2 levels, so this folder's
            // grandchildren are flattened; at depth 6 or more Apply throws.
            int depthLeftUntilMax = MaxFolderDepth - GetTargetAlbumDepth(synchronization.TargetAlbum) + 1;
            if (depthLeftUntilMax <= 0)
            {
                throw new System.Exception("Album depth has been exceeded.");
            }

            // Level 0 is this folder itself; folders at exactly depthLeftUntilMax are collapsed
            // together with everything beneath them.
            var childFolders = GetChildsOfLevel(synchronization, depthLeftUntilMax);

            // Move child folder's files into their parent's level. Uses underscores to create a hierarchy in directory & file names.
            childFolders.ForEach(f => MoveAndRenameFiles(f, f.Parent));

            // Remove empty former child folders.
            childFolders.ForEach(folder =>
            {
                // Only files survive on each parent, including the ones appended by
                // MoveAndRenameFiles, so the flattened folders and their subtrees drop out.
                folder.Parent.SetChildren(folder.Parent.Children.OfType<FileSynchronization>());
            });
        }

        public string Name
        {
            get { return "FlattenIntoParent"; }
        }

        #endregion

        private FolderSynchronization[] GetChildsOfLevel(FolderSynchronization firstLevel, int targetLevel)
        {
            return GetChildsWithLevel(new[] { firstLevel }, 0)
                .TakeWhile(t => t.Item1 <= targetLevel)
                .Where(t => t.Item1 == targetLevel)
                .Select(t => t.Item2)
                .ToArray();
        }

        private IEnumerable<Tuple<int, FolderSynchronization>> GetChildsWithLevel(FolderSynchronization[] currentLevelFolders, int currentLevel)
        {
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
        /// Moves the files of folder and, recursively, of every subfolder into newParentFolder;
        /// newParentFolder stays fixed through the recursion, so every level lands in the same
        /// parent.
        /// </summary>
        private FolderSynchronization MoveAndRenameFiles(FolderSynchronization folder,
            FolderSynchronization newParentFolder)
        {
            var files = folder.Children.OfType<FileSynchronization>();
            if (files.Any())
            {
                var newFiles = files
                    .Select(file =>
                    {
                        // Names of the file's ancestors up to, but not including, the new parent,
                        // in top-down order; e.g. file x.jpg in P/B/C moved into P becomes
                        // B_C_x.jpg.
                        var newParentLineage = file.Parent.Traverse(f => f.Parent)
                            .TakeWhile(f => !FoldersAreIdentical(f, newParentFolder))
                            .Reverse().Select(f => f.Name);
                        var joinedLineage = string.Join("_", newParentLineage) + "_" + file.FileName;

                        // The file is reparented first, and the returned file then gets the
                        // prefixed name.
                        var newFile = file.SetParent(newParentFolder);
                        newFile.FileName = joinedLineage;
                        return newFile;
                    })
                    .ToArray();

                // Each moved file is appended to the new parent's current children one at a time.
                newFiles.ForEach(movedFile => newParentFolder.SetChildren(newParentFolder.Children.Concat(movedFile)));
            }

            // Recursion passes the same new parent, so deeper files get longer name prefixes
            // rather than nesting.
            folder.Children.OfType<FolderSynchronization>().ForEach(subfolder => MoveAndRenameFiles(subfolder, newParentFolder));
            return newParentFolder;
        }

        private bool FoldersAreIdentical(FolderSynchronization first, FolderSynchronization second)
        {
            // Two nulls match and null never matches a folder; when the first folder has a Source
            // only Source paths are compared, otherwise the root-to-folder name chains are
            // compared.
            if (first == null || second == null)
            {
                return first == second;
            }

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
            // Counts non-empty '/'-separated segments, e.g. "a/b/" has depth 2.
            var splitByDelimiter = targetAlbum.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return splitByDelimiter.Length;
        }
    }
}
