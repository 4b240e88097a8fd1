/*
 * Decorates an existing collection so that additions run a callback and raise collection-changed
 * events for binding. Wrap takes a collection field by reference. A null field is replaced with a
 * wrapped new hash set, and a field that is already wrapped is returned as is. Any other
 * collection gets a fresh wrapper on each call while the field itself stays unchanged. Removals
 * raise events only when the target actually removed the item.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Binding;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Entities
{
    public static class EntityCollection
    {
        public static ICollection<T> Wrap<T>(ref ICollection<T> items)
        {
            // The no-op callback keeps OnAdded non-null.
            return Wrap(ref items, item => { });
        }

        public static ICollection<T> Wrap<T>(ref ICollection<T> items, Action<T> onAdded)
        {
            if (items == null)
            {
                // A null field gets a new hash set wrapped in place, so later calls find the
                // wrapper and reuse it.
                items = new HashSet<T>();
                items = new EntityCollection<T>(items, onAdded);
            }
            else if ((items as EntityCollection<T>) == null)
            {
                return new EntityCollection<T>(items, onAdded);
            }
            else
            {
                return (EntityCollection<T>)items;
            }
            return items;
        }
    }

    public class EntityCollection<T> : CollectionDecorator<T>, System.Collections.ICollection, System.Collections.Specialized.INotifyCollectionChanged
    {
        public EntityCollection(ICollection<T> target, Action<T> onAdded)
            : base(target)
        {
            OnAdded = onAdded;
        }

        public Action<T> OnAdded { get; private set; }

        public override void Add(T item)
        {
            base.Add(item);
            // OnAdded runs before listeners are told, so handlers see whatever the callback did to
            // the item.
            if (OnAdded != null)
            {
                OnAdded(item);
            }
            if (CollectionChanged != null)
            {
                // Add events carry the position the target's enumeration gives the item, found by
                // a linear scan after it is added.
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, this.IndexOf(item)));
            }
        }

        public override bool Remove(T item)
        {
            if (base.Remove(item))
            {
                if (CollectionChanged != null)
                {
                    // Remove events carry index -1, since the item's former position is no longer
                    // known.
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, -1));
                }

                return true;
            }

            return false;
        }

        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            // The target is usually a HashSet<T>, which is no non-generic ICollection.
            foreach (var item in this.Target)
            {
                // Copies in the target's enumeration order, advancing index per item, so the array
                // needs room from index onward.
                array.SetValue(item, index++);
            }
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            get { return false; }
        }

        object System.Collections.ICollection.SyncRoot
        {
            get { return null; }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// The position the target's enumeration gives the item, or -1 when it is not there.
        /// </summary>
        private int IndexOf(T item)
        {
            var index = 0;
            foreach (var current in this.Target)
            {
                if (EqualityComparer<T>.Default.Equals(current, item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
