/*
 * Holds three composite commands for Save, Apply and Cancel, each created once in the constructor
 * and never replaced, so child commands can be registered with them.
 */
using Microsoft.Practices.Composite.Presentation.Commands;

namespace velneNex.Umbrella.Presentation
{
    public class ManageViewModel
    {
        public ManageViewModel()
        {
            Save = new CompositeCommand();
            Apply = new CompositeCommand();
            Cancel = new CompositeCommand();
        }

        public CompositeCommand Save { get; private set; }
        public CompositeCommand Apply { get; private set; }
        public CompositeCommand Cancel { get; private set; }
    }
}
