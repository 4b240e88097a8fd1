/*
 * Exposes an untyped collection view model through one Items property.
 */
namespace velneNex.Umbrella.Presentation
{
    public interface ICollectionViewModelProvider
    {
        ICollectionViewModel Items { get; }
    }
}
