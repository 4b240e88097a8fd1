/*
 * Reports a folder synchronization as too big when it directly holds more files than
 * Constants.MaxMediaItemsInFolder, and offers CreateIntegerSiblingsResolution as its single
 * resolution; IsFinal is always true.
 */
using Bradatro.Business.Services.Errors;
using System;
using System.Linq;

namespace Bradatro.Business.Services.Errors.FolderTooBig
{
    public class FolderIsTooBigErrorDefinition : IFolderErrorDefinition
    {
        public FolderIsTooBigErrorDefinition()
        {
            Resolutions = new IFolderErrorResolution[]
                {
                    new CreateIntegerSiblingsResolution(), 
                };
        }

        #region IFolderErrorDefinition Members

        public bool IsFinal
        {
            get { return true; }
        }

        public bool HasError(FolderSynchronization folderSynchronization)
        {
            // Only direct FileSynchronization children are counted, so files inside subfolders are
            // ignored and a count equal to the limit passes.
            return folderSynchronization.Children.OfType<FileSynchronization>().Count() > Constants.MaxMediaItemsInFolder;
        }

        public string Name
        {
            get { return "FolderIsTooBigError"; }
        }

        public IFolderErrorResolution[] Resolutions { get; private set; }

        #endregion
    }
}
