/*
 * Declares a context-providing view model with an untyped Model and a New method.
 */
using velneNex.Umbrella.Context;

namespace velneNex.Umbrella.Presentation
{
    public interface IViewModel : IContextProvider
    {
        void New();
        object Model{ get; set; }
    }
}
