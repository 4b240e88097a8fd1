/*
 * A named file error that tests one FileSynchronization for a conflict and lists its possible
 * resolutions.
 */
namespace Bradatro.Business.Services.Errors
{
    public interface IFileErrorDefinition : IErrorDefinition
    {
        bool HasConflict(FileSynchronization fileSynchronization);
        IFileErrorResolution[] Resolutions { get; }
    }
}
