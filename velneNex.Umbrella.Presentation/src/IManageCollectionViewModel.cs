/*
 * Declares Add and Remove commands alongside an untyped collection view model.
 */
using System.Windows.Input;
using velneNex.Umbrella.Dependencies;

namespace velneNex.Umbrella.Presentation
{
    public interface IManageCollectionViewModel
    {
        ICommand Add { get; }
        ICommand Remove { get; }

        ICollectionViewModel Items { get; }
    }
}
