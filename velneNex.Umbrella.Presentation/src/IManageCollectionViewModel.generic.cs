/*
 * Typed form that hides Items with a typed collection and can be enumerated as T.
 */
using System.Collections.Generic;
using velneNex.Umbrella.Dependencies;

namespace velneNex.Umbrella.Presentation
{
    public interface IManageCollectionViewModel<T> : IManageCollectionViewModel, IEnumerable<T>
    {
        new ICollectionViewModel<T> Items { get; }
    }
}
