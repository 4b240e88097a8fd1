using System.Linq;

namespace ApplicationFramework.DAL
{
    /// <summary>
    /// Data access for one entity type within a unit of work.
    /// </summary>
    public interface IRepository<T>
        where T : class
    {
        /// <summary>
        /// Query data from the current context
        /// </summary>
        IQueryable<T> Query();

        void Add(T entity);

        void Update(T entity);

        void Delete(T entity);
    }
}
