/*
 * Declares a method that takes a builder function for an extension of type TExtension and returns
 * that type.
 */
namespace velneNex.Umbrella.Presentation.Light
{
    public interface IViewModelExtensionProvider
    {
        TExtension FindOrCreateExtension<TExtension>(System.Func<TExtension> builder) where TExtension : IViewModelExtension;
    }
}
