using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Presentation.Light;

namespace ApplicationFramework.Presentation.SVM
{
    /// <summary>
    /// The subject view model extension of one view model, disposed with it.
    /// </summary>
    public class SubjectViewModelProvider : IViewModelExtension
    {
        public SubjectViewModelProvider(ViewModelBase owner, ISchedulers schedulers)
        {
        }

        public void Dispose()
        {
        }
    }
}
