/*
 * Declares a yes-or-no check of whether a file, given only by its path string, is of an accepted
 * type.
 */
namespace Bradatro.Business.Contracts
{
    public interface IFileTypeValidationService
    {
        bool IsFileOfValidType(string filePath);
    }
}
