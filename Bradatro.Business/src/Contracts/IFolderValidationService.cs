/*
 * Validates folder names and lengths and rewrites names by swapping illegal characters for a
 * caller-given replacement string. Checks take FolderSynchronization batches, a single
 * IStorageFolder or a plain name. Most checks return an asynchronous boolean;
 * CheckFolderNameForIllegalCharaters answers synchronously.
 */
using System.Collections.Generic;
using ApplicationFramework.Storage;
using velneNex.Umbrella;
using Bradatro.Business.Services;

namespace Bradatro.Business.Contracts
{
    public interface IFolderValidationService
    {
        IAsyncValue<bool> CheckFolderNames(IEnumerable<FolderSynchronization> storageItem);
        IAsyncValue<bool> CheckFolderNames(IStorageFolder folder);
        IAsyncValue<bool> CheckLengths(IEnumerable<FolderSynchronization> folderSynchronizationItems);
        IAsyncValue<bool> CheckFolderNameForIllegalCharatersAsync(IEnumerable<FolderSynchronization> folders);
        bool CheckFolderNameForIllegalCharaters(IEnumerable<FolderSynchronization> folders);
        /// <summary>
        /// Returns void, unlike the descriptor, descriptor-sequence and string overloads below,
        /// which all return their rewritten results.
        /// </summary>
        void ReplaceIllegalCharacters(IEnumerable<FolderSynchronization> folders, string replacement);
        IAsyncValue<bool> CheckLength(IStorageFolder folder);
        IFolderDescriptor ReplaceIllegalCharacters(IFolderDescriptor folder, string replacement);
        /// <summary>
        /// Takes any sequence of descriptors but hands back an array.
        /// </summary>
        IFolderDescriptor[] ReplaceIllegalCharacters(IEnumerable<IFolderDescriptor> folders, string replacement);
        string ReplaceIllegalCharacters(string name, string replacement);
        IAsyncValue<bool> CheckFolderName(string folderName);
    }
}
