/*
 * Quality page view model holding resolution selection and GoPro child view models, both
 * registered in the constructor.
 */
using velneNex.Umbrella.Presentation.Light;
using Bradatro.Presentation.Preferences;

namespace Bradatro.Presentation.Quality
{
    public class QualityViewModel : ViewModelBase
    {
        public QualityViewModel()
        {
            RegisterChildViewModels(ResolutionSelection = new ResolutionSelectionViewModel(),
                                    GoPro = new GoProViewModel());
        }

        public ResolutionSelectionViewModel ResolutionSelection { get; private set; }
        public GoProViewModel GoPro { get; set; }
    }
}
