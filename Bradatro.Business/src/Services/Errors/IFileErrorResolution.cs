/*
 * A named fix applied to one FileSynchronization, returning nothing.
 */
namespace Bradatro.Business.Services.Errors
{
    public interface IFileErrorResolution
    {
        string Name { get; }

        void Apply(FileSynchronization synchronization);
    }
}
