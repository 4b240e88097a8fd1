using System.Windows;
using Bradatro.Presentation;
using CommonServiceLocator;
using velneNex.Umbrella.Presentation.Light;

namespace Bradatro.Views
{
    public static class ViewModelAttachment
    {
        /// <summary>
        /// Gives a page the view model registered for its type, built from the current mode's
        /// service locator. The registry also extends the children of the model the view already
        /// holds, so the page first takes the shell's model, as if it inherited it from the frame.
        /// </summary>
        public static void AttachViewModel(this FrameworkElement view)
        {
            view.DataContext = Application.Current.MainWindow.DataContext;
            view.DataContext = ServiceLocator.Current.GetInstance<IViewModelRegistry<ApplicationPages>>()
                                             .GetViewModel(view.GetType().FullName, new GenericView(view), ServiceLocator.Current);
        }
    }
}
