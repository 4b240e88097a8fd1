/*
 * Declares a collection view model that is a dependency, raises property-change notifications, can
 * be invalidated and provides a context. It exposes a WPF CollectionViewSource, an items
 * dependency, a current item and a boolean HasCurrent dependency. The generic form adds a typed
 * current item, the source items and a filtered sequence.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using velneNex.Umbrella.Context;
using velneNex.Umbrella.Dependencies;

namespace velneNex.Umbrella.Presentation
{
    public interface ICollectionViewModel : IDependency, INotifyPropertyChanged, IInvalidatable, IContextProvider
    {
        CollectionViewSource Source { get; }
        IDependency ItemsDependency { get; }

        object Current { get; set; }
        IDependency<bool> HasCurrent { get; }
    }

    public interface ICollectionViewModel<T> : ICollectionViewModel
    {
        new T Current { get; set; }
        ICollection<T> SourceItems { get; }

        IEnumerable<T> FilteredItems { get; }

    }
}
