/*
 * View model that adds no members to ViewModelBase.
 */
using velneNex.Umbrella.Presentation.Light;

namespace Bradatro.Presentation.Shell
{
    public class EmptyViewModel : ViewModelBase
    {
    }
}
