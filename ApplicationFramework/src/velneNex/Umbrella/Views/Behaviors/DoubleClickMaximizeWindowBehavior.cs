using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Views;
using velneNex.Umbrella.Views.Behaviors;

namespace velneNex.Umbrella.Views.Behaviors
{
    /// <summary>
    /// A behavior which can be used to maximize or reduce windows.
    /// </summary>
    public class DoubleClickMaximizeWindowBehavior : AutoDisposableBehaviorBase<Control>
    {
        /// <summary>
        /// One logger is shared by all instances of this behavior.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The window that should be maximized/reduced.
        /// </summary>
        private Window _window;

        /// <summary>
        /// Gets the window that should be maximized/reduced.
        /// </summary>
        /// <value>The win.</value>
        protected Window Root
        {
            get
            {
                // The parent window is looked up once and cached, so the behavior keeps toggling
                // the window it first found even if the control is later moved to another window.
                return Lazy.Get<Window>(ref _window,
                                          () => Extensions.DependencyObjectExtensions.FindFirstParent<Window>(AssociatedObject, true));
            }
        }


        /// <summary>
        /// Attach the behavior to the object.
        /// </summary>
        /// <remarks>Must be implemented by derived class.</remarks>
        protected override IDisposable Attach()
        {
            // Each double-click flips between Maximized and Normal; a Minimized window becomes
            // Maximized. Errors are logged rather than rethrown, and the returned subscription
            // removes the handler when disposed.
            return Observable.Do<System.Reactive.EventPattern<MouseButtonEventArgs>>(
                Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                    h => AssociatedObject.MouseDoubleClick += h,
                    h => AssociatedObject.MouseDoubleClick -= h),
                _ => Root.WindowState = Root.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized).Subscribe(
                _ => { }, err => _log.Error("Error while maximizing / reducing window", err));
        }
    }
}
