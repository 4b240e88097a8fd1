/*
 * Wraps a collection view model with Add and Remove commands and exposes its filtered items for
 * enumeration. Add builds an item through the supplied factory, attaches it to the collection when
 * it is an IContextProvider, appends it to SourceItems and selects it. Remove takes the current
 * item, clears the selection, removes it from SourceItems and then runs the optional OnRemoved
 * callback. Add and Remove change SourceItems, but enumeration walks FilteredItems, so items
 * hidden by a filter are not enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;

using velneNex.Umbrella.Context;
using velneNex.Umbrella.Dependencies;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation
{
    public class ManageCollectionViewModel<T> : ViewModel, IManageCollectionViewModel<T>, IEnumerable<T>
    {
        public ManageCollectionViewModel(ICollectionViewModel<T> items, Func<T> factory)
        {
            Items = items;
            Factory = factory;
        }

        #region IManageCollectionViewModel<T> Members

        public ICollectionViewModel<T> Items { get; private set; }

        ICollectionViewModel IManageCollectionViewModel.Items
        {
            get { return Items; }
        }

        public Func<T> Factory { get; private set; }

        public CollectionViewSource Source
        {
            get { return Items.Source; }
        }

        #region " Add "

        private Func<IDependency<bool>> canAdd;

        public virtual Func<IDependency<bool>> CanAdd
        {
            // The fallback handed to Lazy.Get is a factory that returns null rather than a
            // condition, so a caller must assign CanAdd to make adding conditional.
            get { return Lazy.Get(ref canAdd, () => null); }
            set
            {
                canAdd = value;
            }
        }

        public virtual ICommand Add
        {
            get
            {
                return CommandProvider.Get(() => Add,
                                           x =>
                                           x.CanExecute(CanAdd)
                                           .Execute(() =>
                                                        {
                                                            T item = Factory();
                                                            // Attaching happens before the item enters
                                                            // SourceItems, so the item already has its context
                                                            // when it joins the collection.
                                                            item.Maybe<IContextProvider>(i => i.AttachTo(Items));

                                                            Items.SourceItems.Add(item);
                                                            // Moving the view's current position to the new item
                                                            // selects it right away, which in turn feeds the
                                                            // default CanRemove check through Items.HasCurrent.
                                                            Items.Source.View.MoveCurrentTo(item);
                                                        })
                                 );
            }
        }

        #endregion

        #region " Remove "

        private Func<IDependency<bool>> canRemove;

        public virtual Func<IDependency<bool>> CanRemove
        {
            // The default condition lets Remove run only while the collection has a current item,
            // so there is always something to remove.
            get { return Lazy.Get(ref canRemove, () => () => Items.HasCurrent); }
            set { canRemove = value; }
        }

        public virtual Action<T> OnRemoved { get; set; }

        public virtual ICommand Remove
        {
            get
            {
                return CommandProvider.Get(() => Remove,
                                           x =>
                                           x.CanExecute(CanRemove)
                                               .Execute(() =>
                                           {
                                               // The item is captured before the current position
                                               // is cleared on the next step, so it is still known
                                               // for the removal and for the callback.
                                               var item = Items.Current;

                                               Items.Source.View.MoveCurrentTo(null);

                                               Items.SourceItems.Remove(item);

                                               // OnRemoved runs only after the item has left
                                               // SourceItems, and it is skipped when no callback
                                               // has been set.
                                               OnRemoved.Maybe<Action<T>>(r => r(item));
                                           })
                       );
            }
        }

        #endregion

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // Enumeration uses FilteredItems, so a filter on the collection also limits what
            // callers see through this class.
            return Items.FilteredItems.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
