/*
 * Adds GetParent, which takes the directory part of a file's Path and opens it through GetFolder,
 * so a missing folder is created.
 */
using velneNex.Umbrella;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.IO;

namespace ApplicationFramework.Storage
{
    public static class StorageServiceExtensions
    {
        public static IAsyncValue<IStorageFolder> GetParent(this IStorageService service, IStorageFile file, IScheduler scheduler = null)
        {
            return service.GetFolder(Path.GetDirectoryName(file.Path), scheduler);
        }
    }
}
