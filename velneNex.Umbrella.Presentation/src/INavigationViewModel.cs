/*
 * Exposes a settable Navigate command; SearchViewModel's LoadCurrent runs it for the current item.
 */
using System.Windows.Input;

namespace velneNex.Umbrella.Presentation
{
    public interface INavigationViewModel
    {
        ICommand Navigate { get; set; }
    }
}
