/*
 * Generic repository over one Context. Queries and adds go straight to the context's DbSet.
 * Updates and deletes first check whether the context already tracks the entity and otherwise
 * attach it. Nothing is saved here: changes reach the database when the context saves, as
 * UnitOfWork.Flush does.
 */
using System.Linq;
using ApplicationFramework.DAL;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Diagnostics;

namespace Bradatro.DAL
{
    public class Repository<T> : IRepository<T>
        where T : class
    {
        private readonly Context _context;

        public Repository( Context context )
        {
            _context = context;
        }

        public IQueryable<T> Query()
        {
            // Returns the live DbSet, so the query runs when enumerated and its results are
            // tracked by this context.
            return _context.Set<T>();
        }

        public void Add( T entity )
        {
            _context.Set<T>().Add( entity );
        }

        public void Update( T entity )
        {
            using ( Performance.Measure( "Repository.Update" ) )
            {
                System.Data.Entity.Core.Objects.ObjectStateEntry entry;

                // A tracked entity only has its existing entry flagged as modified.
                if ( _context.ObjectContext.ObjectStateManager.TryGetObjectStateEntry( entity, out entry ) )
                {
                    entry.SetModified();
                }
                else
                {
                    // A detached instance is attached and set to Modified, so SaveChanges writes
                    // every mapped column from it. Attaching fails if the context already tracks
                    // another instance with the same key.
                    _context.Set<T>().Attach( entity );
                    _context.Entry( entity ).State = System.Data.Entity.EntityState.Modified;
                }
            }
        }

        public void Delete( T entity )
        {
            using ( Performance.Measure( "Repository.Delete" ) )
            {
                System.Data.Entity.Core.Objects.ObjectStateEntry entry;

                // A tracked entity is deleted through its existing entry.
                if ( _context.ObjectContext.ObjectStateManager.TryGetObjectStateEntry( entity, out entry ) )
                {
                    entry.Delete();
                }
                else
                {
                    // Remove only accepts tracked entities, so a detached one is attached first.
                    // The delete then uses the key and Version carried by the passed instance.
                    _context.Set<T>().Attach( entity );
                    _context.Set<T>().Remove( entity );
                }
            }
        }
    }
}
