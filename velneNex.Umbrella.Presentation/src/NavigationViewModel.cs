/*
 * A view model that carries a Navigate command and exposes its wrapped model through
 * IViewModel<TModel>.
 */
using System.Windows.Input;

namespace velneNex.Umbrella.Presentation
{
    public class NavigationViewModel<TModel, TViewModel> : ViewModel<TViewModel>, IViewModel<TModel>, INavigationViewModel
        where TViewModel : IViewModel<TModel>
    {
        public ICommand Navigate { get; set; }

        #region IViewModel<TModel> Members

        TModel IViewModel<TModel>.Model
        {
            // Returns default(TModel) while no model wrapper exists, instead of failing.
            get { return Model == null ? default(TModel) : Model.Model; }
            set
            {
                // When no wrapper exists, New() is called first so that the assignment on the next
                // line has a wrapper to write to.
                if (Model == null)
                    New();

                Model.Model = value;
            }
        }

        #endregion
    }
}
