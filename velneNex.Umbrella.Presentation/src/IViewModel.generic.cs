/*
 * Hides the untyped Model with a Model of type TModel.
 */
using velneNex.Umbrella.Context;

namespace velneNex.Umbrella.Presentation
{
    public interface IViewModel<TModel> : IViewModel
    {
        new TModel Model { get; set; }
    }
}
