/*
 * Arguments for IBusiness<T>.Read. Criteria may be a Guid id, an Expression<Func<T,bool>>, or a
 * Func over IQueryable<T>.
 */
using System;
using velneNex.Umbrella.Loading;

namespace velneNex.Umbrella.Business
{
    public class LoadOptions
    {
        public LoadStrategy Strategy { get; set; }
        public object Criteria { get; set; }
        public Type ConcreteType { get; set; }
        public LoadSchema Schema { get; set; }
        public bool Cachable { get; set; }
    }
}
