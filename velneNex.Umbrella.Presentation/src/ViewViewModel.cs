/*
 * Holds a single settable OK command.
 */
using System.Windows.Input;

namespace velneNex.Umbrella.Presentation
{
    public class ViewViewModel
    {
        public ICommand OK { get; set; }
    }
}
