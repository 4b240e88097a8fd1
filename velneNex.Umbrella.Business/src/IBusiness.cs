/*
 * Contract for per-entity business services: schema-bound queries, reads driven by LoadOptions or
 * PaginationOptions, and create, update and delete.
 */
using System.Linq;
using velneNex.Umbrella.Entities;

namespace velneNex.Umbrella.Business
{
   
    public interface IBusiness<T>
    {
        IQueryable<T> Query( Loading.LoadSchema schema );
        System.Collections.Generic.IEnumerable<T> Read( LoadOptions options );
        PaginatedResult<T> Read( PaginationOptions options );
        void Create( T entity );
        T Update( T entity, T previousEntity );
        void Delete( T entity );
    }
        
}
