/*
 * A named folder error with an IsFinal flag, a test over one FolderSynchronization, and its
 * candidate resolutions.
 */
namespace Bradatro.Business.Services.Errors
{
    public interface IFolderErrorDefinition : IErrorDefinition
    {
        bool IsFinal { get; }
        bool HasError(FolderSynchronization folderSynchronization);
        IFolderErrorResolution[] Resolutions { get; }
    }  
}
