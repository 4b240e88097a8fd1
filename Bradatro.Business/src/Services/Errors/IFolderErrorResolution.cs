/*
 * A named folder fix that also receives the whole SynchronizationJob when applied.
 */
namespace Bradatro.Business.Services.Errors
{
    public interface IFolderErrorResolution
    {
        string Name { get; }
        void Apply(FolderSynchronization synchronization, SynchronizationJob job);
    }
}
