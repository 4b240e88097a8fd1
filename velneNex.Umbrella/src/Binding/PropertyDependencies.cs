using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Binding
{
    /// <summary>
    /// Which properties of a bindable are computed from which others.
    /// </summary>
    public class PropertyDependencies
    {
        private readonly Dictionary<string, List<string>> dependents = new Dictionary<string, List<string>>();

        /// <summary>
        /// The property is invalidated, and so announced as changed, whenever one of the
        /// dependencies changes.
        /// </summary>
        public void Register<T>(Expression<Func<object>> property, params Expression<Func<T>>[] dependencies)
        {
            var propertyName = property.GetMemberName();
            dependencies.ForEach(x => dependents.FindOrCreate(x.GetMemberName(), () => new List<string>()).Add(propertyName));
        }

        internal IEnumerable<string> Find(string propertyName)
        {
            List<string> result;
            return dependents.TryGetValue(propertyName, out result) ? result.ToArray() : Enumerable.Empty<string>();
        }
    }
}
