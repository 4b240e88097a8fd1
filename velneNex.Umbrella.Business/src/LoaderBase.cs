/*
 * Base for data loaders. Load runs the subclass's Write inside the delegate passed to
 * UnitOfWorkFactory.Write, and Write uses Create and GetAll, which go through IBusiness<T> so that
 * rules apply.
 */
using CommonServiceLocator;
using velneNex.Umbrella.DAL;
using velneNex.Umbrella.Entities;
using System.Collections.Generic;

namespace velneNex.Umbrella.Business
{
    public abstract class LoaderBase : Injectable
    {
        [global::Unity.Dependency]
        public IUnitOfWorkFactory UnitOfWorkFactory
        {
            get; set;
        }

        public virtual void Load()
        {
            UnitOfWorkFactory.Write(() => {
                Write();
            });
        }

        protected virtual void Write()
        {
            
        }
        
        protected T Create<T>(T entity) where T : Entity
        {
            
            // Resolving the business service rather than a repository means before and after rules
            // run on each created entity.
            var biz = ServiceLocator.GetInstance<IBusiness<T>>();
            biz.Create(entity);
            return entity;
        }

        protected IEnumerable<T> GetAll<T>() where T : Entity
        {
            var biz = ServiceLocator.GetInstance<IBusiness<T>>();
            // The predicate x => true matches every entity; the result is a deferred query that
            // runs only when enumerated.
            return biz.Read( x => true );
        }
    }
   
}
