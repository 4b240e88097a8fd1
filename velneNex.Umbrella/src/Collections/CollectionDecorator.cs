/*
 * Forwards every ICollection<T> member to a wrapped collection. Add, Remove and Clear are virtual,
 * so a subclass can observe or change writes. Contains, Count, copying and enumeration go straight
 * to the target.
 */
using System.Collections;
using System.Collections.Generic;

namespace velneNex.Umbrella.Collections
{
    /// <summary>
    /// Passes every call on to the target collection; subclasses override Add and Remove to act on
    /// changes.
    /// </summary>
    public class CollectionDecorator<T> : ICollection<T>
    {
        public CollectionDecorator(ICollection<T> target)
        {
            Target = target;
        }

        /// <summary>
        /// Subclasses write to the wrapped collection through this, without going back through
        /// their own overrides.
        /// </summary>
        protected ICollection<T> Target { get; private set; }

        public virtual void Add(T item)
        {
            Target.Add(item);
        }

        public virtual bool Remove(T item)
        {
            return Target.Remove(item);
        }

        public virtual void Clear()
        {
            Target.Clear();
        }

        public bool Contains(T item)
        {
            return Target.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Target.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return Target.Count; }
        }

        public bool IsReadOnly
        {
            get { return Target.IsReadOnly; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Target.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator is the generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
