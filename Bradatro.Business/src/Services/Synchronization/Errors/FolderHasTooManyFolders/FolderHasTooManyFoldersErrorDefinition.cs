/*
 * Flags a folder whose direct subfolders number more than Constants.MaxSubFoldersAllowed. It
 * offers CreatingStringSiblingResolution as its only resolution.
 */
using System;
using System.Linq;
using Bradatro.Business.Services.Errors;

namespace Bradatro.Business.Services.Synchronization.Errors.FolderHasTooManyFolders
{
    public class FolderHasTooManyFoldersErrorDefinition : IFolderErrorDefinition
    {
        public FolderHasTooManyFoldersErrorDefinition()
        {
            Resolutions = new[] { new CreatingStringSiblingResolution() };
        }

        public bool IsFinal
        {
            get { return true; }
        }

        public bool HasError(FolderSynchronization folderSynchronization)
        {
            // Only direct FolderSynchronization children are counted; files and deeper levels are
            // ignored.
            return folderSynchronization.Children.OfType<FolderSynchronization>().Count() > Constants.MaxSubFoldersAllowed;
        }

        public string Name { get { return "FolderHasTooManyFoldersError"; } }

        public IFolderErrorResolution[] Resolutions { get; private set; }
    }
}
