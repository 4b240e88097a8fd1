/*
 * Asynchronously obtains an array of storage files, optionally filtered by a string, or a single
 * storage folder.
 */
using ApplicationFramework.Storage;
using velneNex.Umbrella;

namespace ApplicationFramework.Presentation.FileSelection
{
    public interface IFileSelectionService
    {
        IAsyncValue<IStorageFile[]> GetFiles();

        IAsyncValue<IStorageFolder> GetFolder();

        IAsyncValue<IStorageFile[]> GetFiles(string filter);
    }
}
