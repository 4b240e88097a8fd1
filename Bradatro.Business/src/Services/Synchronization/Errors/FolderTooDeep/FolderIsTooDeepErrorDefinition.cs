/*
 * Flags a folder synchronization whose target album, extended by its nested subfolders, would
 * exceed five levels, and lists CreateSiblingResolution followed by FlattenIntoParent as
 * resolutions. HasError takes the depth of the target album path, and IsFolderTooDeep adds one
 * level for each subfolder layer. IsFinal always returns true.
 */
using Bradatro.Business.Services.Errors;
using System;
using System.Linq;

namespace Bradatro.Business.Services.Synchronization.Errors.FolderTooDeep
{
    public class FolderIsTooDeepErrorDefinition : IFolderErrorDefinition
    {
        private const int MaxFolderDepth = 5;

        public FolderIsTooDeepErrorDefinition()
        {
            Resolutions = new IFolderErrorResolution[]
                {
                    new CreateSiblingResolution(), 
                    new FlattenIntoParent(),
                };
        }

        #region IFolderErrorDefinition Members

        public bool IsFinal
        {
            get { return true; }
        }

        public bool HasError(FolderSynchronization folderSynchronization)
        {
            var currentDepth = GetTargetAlbumDepth(folderSynchronization.TargetAlbum);
            return IsFolderTooDeep(folderSynchronization, currentDepth);
        }

        public string Name
        {
            get { return "FolderIsTooDeepError"; }
        }

        public IFolderErrorResolution[] Resolutions { get; private set; }

        #endregion

        private bool IsFolderTooDeep(FolderSynchronization folder, int depth)
        {
            // Fails once any level goes past 5: album "a/b/c/d" (depth 4) with a sub-subfolder
            // reaches 6 and reports an error.
            if (depth > MaxFolderDepth)
            {
                return true;
            }

            // Each child folder is one level deeper; one too-deep branch is enough, and a folder
            // at depth 5 or less with no subfolders passes.
            return folder.Children.OfType<FolderSynchronization>()
                .Any(child => IsFolderTooDeep(child, depth + 1));
        }

        private int GetTargetAlbumDepth(string targetAlbum)
        {
            // Empty segments are dropped, so leading, trailing or doubled slashes add no depth.
            var splitByDelimiter = targetAlbum.Split(new[] { '/'}, StringSplitOptions.RemoveEmptyEntries);
            return splitByDelimiter.Length;
        }
    }
}
