using System;
using System.Reactive.Linq;
using System.Windows;
using Bradatro.Presentation;
using CommonServiceLocator;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Navigation;

namespace Bradatro.Views
{
    public static class ViewModelAttachment
    {
        /// <summary>
        /// Gives a page the view model registered for its type, built from the current mode's
        /// service locator. The registry also extends the children of the model the view already
        /// holds, so the page first takes the shell's model, as if it inherited it from the frame.
        /// The model is built once the navigation that opened the page is current, as it may read
        /// that navigation's request; attached then gets it.
        /// </summary>
        public static void AttachViewModel(this FrameworkElement view, Action<object> attached = null)
        {
            view.DataContext = Application.Current.MainWindow.DataContext;
            ServiceLocator.Current.GetInstance<INavigationController<ApplicationPages>>().WhenNavigated(() =>
            {
                view.DataContext = ServiceLocator.Current.GetInstance<IViewModelRegistry<ApplicationPages>>()
                                                 .GetViewModel(view.GetType().FullName, new GenericView(view), ServiceLocator.Current);
                attached.Maybe(a => a(view.DataContext));
            });
        }

        /// <summary>
        /// Runs the action once, when the navigation under way has become current. WPF builds a page
        /// between the frame's Navigating and Navigated events, and the navigation history takes
        /// the new request only on Navigated.
        /// </summary>
        public static void WhenNavigated(this INavigationController<ApplicationPages> navigation, Action action)
        {
            Observable.FromEventPattern<EventArgs>(h => navigation.Navigated += h, h => navigation.Navigated -= h)
                      .Take(1)
                      .Subscribe(_ => action());
        }
    }
}
