/*
 * Flags a file synchronization whose source path is too long. The error is final, and its
 * resolutions array is empty, so no automatic fix is offered.
 */
namespace Bradatro.Business.Services.Synchronization.Errors.FilePathTooLong
{
    using Bradatro.Business.Services.Errors;

    public class FilePathTooLongErrorDefinition : IFileErrorDefinition
    {
        public FilePathTooLongErrorDefinition()
        {
            Resolutions = new IFileErrorResolution[0];
        }

        public string Name
        {
            get { return "FilePathTooLongErrorDefinition"; }
        }

        public bool IsFinal
        {
            get { return true; }
        }

        public bool HasConflict(FileSynchronization fileSynchronization)
        {
            // The comparison is inclusive: a path whose length equals the constant already counts
            // as a conflict.
            return fileSynchronization.Source.Path.Length >= Constants.MaxFilePathLength; //  The max path length allowed by Windows
        }

        public IFileErrorResolution[] Resolutions { get; private set; }
    }
}
