/*
 * Declares a collection view model paired with an asynchronous Load command. The generic form
 * hides the untyped Items with a typed collection.
 */
using velneNex.Umbrella.Client.Commands;

namespace velneNex.Umbrella.Presentation
{
    public interface IAsyncCollectionViewModel
    {
        IAsyncCommand Load { get; }
        ICollectionViewModel Items { get; }
    }

    public interface IAsyncCollectionViewModel<T> : IAsyncCollectionViewModel
    {
        new ICollectionViewModel<T> Items { get; }
    }
}
