/*
 * Configures a subject view model by name, owner and an asynchronous initial value, and
 * ToViewModel builds it.
 */
using System;
using velneNex.Umbrella;
using velneNex.Umbrella.Presentation.Light;
using ApplicationFramework.Presentation.OVM;

namespace ApplicationFramework.Presentation.SVM
{
    public interface ISubjectViewModelBuilder<TValue>
    {
        string Name { get; set; }

        ViewModelBase Owner { get; set; }

        Func<IAsyncValue<TValue>> InitialValueSelector { get; set; }

        ISubjectViewModel<TValue> ToViewModel();
        
        /// <summary>
        /// Maps one observable view model builder to another, so callers can adjust it.
        /// </summary>
        Func<IObservableViewModelBuilder<TValue>, IObservableViewModelBuilder<TValue>> ObservableBuilder { get; set; }
    }
}
