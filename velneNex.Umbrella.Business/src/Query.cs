/*
 * Create returns its lambda unchanged; it only gives the lambda the delegate type that
 * Business<T>.Read accepts as Criteria.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Business
{
    public class Query<T>
    {
        public static Func<IQueryable<T>, IEnumerable<T>> Create( Func<IQueryable<T>, IEnumerable<T>> query )
        {
            return query;
        }
    }
    
}
