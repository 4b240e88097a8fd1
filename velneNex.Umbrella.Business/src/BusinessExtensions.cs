/*
 * Convenience overloads that wrap an id or a predicate into LoadOptions and forward to
 * IBusiness<T>.Read. Arguments the caller leaves out become a null schema and, for ids, the Eager
 * strategy.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using velneNex.Umbrella.Entities;
using Loading = velneNex.Umbrella.Loading;

namespace velneNex.Umbrella.Business
{
    public static class BusinessExtensions
    {
        public static IEnumerable<TEntity> Read<TEntity>(this IBusiness<TEntity> business,
                    Expression<Func<TEntity, bool>> predicate)
            where TEntity : Entity
        {
            return business.Read(predicate, null);
        }

        public static TEntity Read<TEntity>(this IBusiness<TEntity> business, Guid id )
        {
            return business.Read( id, null, LoadStrategy.Eager );
        }
        public static TEntity Read<TEntity>(this IBusiness<TEntity> business, Guid id, LoadStrategy strategy )
        {
            return business.Read(id, null, strategy);
        }
        
        public static TEntity Read<TEntity>(this IBusiness<TEntity> business, Guid id, Loading.LoadSchema schema, LoadStrategy strategy)
        {
            // SingleOrDefault returns null when no entity has the id and throws
            // InvalidOperationException if the query yields more than one.
            return business.Read(new LoadOptions {Criteria = id, Strategy = strategy, Schema = schema}).SingleOrDefault();
        }
        
        public static IEnumerable<TEntity> Read<TEntity>(this IBusiness<TEntity> business, Expression<Func<TEntity, bool>> predicate, Loading.LoadSchema schema)
        {
            return business.Read(new LoadOptions {Criteria = predicate, Schema = schema});
        }

        public static IEnumerable<TEntity> Read<TEntity>(this IBusiness<TEntity> business, Expression<Func<TEntity, bool>> predicate, Loading.LoadSchema schema, bool cachable)
        {
            // Cachable and Strategy only travel inside LoadOptions; Business<T>.Read dispatches on
            // Criteria and passes only Schema on.
            return business.Read(new LoadOptions {Criteria = predicate, Schema = schema, Cachable = cachable});
        }
    }
    
}
