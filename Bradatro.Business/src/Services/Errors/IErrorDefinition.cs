/*
 * Base of error definitions, exposing only a name shared by the file and folder variants.
 */
namespace Bradatro.Business.Services.Errors
{
    public interface IErrorDefinition
    {
        string Name { get; }
    }
}
