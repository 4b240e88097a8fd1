/*
 * Opens units of work in a given mode; ReadOnly is an alias of Read.
 */
namespace ApplicationFramework.DAL
{
    public enum WorkMode
    {
        Read,
        ReadWrite,
        ReadOnly = Read
    }
    
    public interface IUnitOfWorkFactory
    {
        IUnitOfWork Create(WorkMode mode);
    }
}
