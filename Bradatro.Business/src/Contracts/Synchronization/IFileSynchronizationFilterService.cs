/*
 * Narrows an array of FileSynchronization tasks asynchronously, either by dropping only
 * unsupported ones or by also dropping those already enqueued.
 */
using velneNex.Umbrella;
using Bradatro.Business.Services;

namespace Bradatro.Business.Contracts.Synchronization
{
    public interface IFileSynchronizationFilterService
    {
        IAsyncValue<FileSynchronization[]> FilterEnqueuedAndUnsupportedTasks(FileSynchronization[] file);
        IAsyncValue<FileSynchronization[]> FilterUnsupportedTasks(FileSynchronization[] items);
    }
}
