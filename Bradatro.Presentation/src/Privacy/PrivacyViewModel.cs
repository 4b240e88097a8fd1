/*
 * Privacy page view model whose one child, the folder privacy list, is registered through
 * RegisterChildViewModels.
 */
using velneNex.Umbrella.Presentation.Light;

namespace Bradatro.Presentation.Privacy
{
    public class PrivacyViewModel : ViewModelBase
    {
        public PrivacyViewModel()
        {
            RegisterChildViewModels(ProtectableFolders = new FoldersPrivaciesViewModel());
        }

        public FoldersPrivaciesViewModel ProtectableFolders { get; private set; }
    }
}
