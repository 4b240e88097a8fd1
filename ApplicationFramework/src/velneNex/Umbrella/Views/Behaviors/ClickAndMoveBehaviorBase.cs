/*
 * Base for behaviors that track a left-button drag on an element and report each offset from the
 * press point. A press not already handled captures the mouse and records where it happened. Each
 * MouseMove seen by the owning window then becomes an offset passed to Do, until MouseUp ends the
 * drag and releases capture. Derived types implement Do to act on the offset.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using velneNex.Umbrella.Views.Extensions;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Views.Behaviors
{
    /// <summary>
    /// Provide an Attached behavior to add the ability to move by cliking and dragging.
    /// You shold derive from this class an set a concrete drive behavior to the target (e.g. MoveWindowBehavior)
    /// </summary>
    public abstract class ClickAndMoveBehaviorBase : AutoDisposableBehaviorBase<UIElement>
    {
        private System.Windows.Window _window;

        protected abstract void Do(Point point);

        /// <summary>
        /// Searches the element's ancestors for a Window through FindFirstParent, routed through
        /// Lazy.Get with _window.
        /// </summary>
        protected System.Windows.Window Root
        {
            get
            {
                return Lazy.Get(ref _window, () => AssociatedObject.FindFirstParent<System.Windows.Window>(true));
            }
        }

        private static velneNex.Umbrella.Logging.ILog _log = velneNex.Umbrella.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected override IDisposable Attach()
        {
            // Without a Window ancestor nothing is wired, and null is returned as the
            // subscription.
            if (Root == null) return null;

            var left = Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                    h => AssociatedObject.MouseLeftButtonDown += h,
                    h => AssociatedObject.MouseLeftButtonDown -= h);

            var up = Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                    h => AssociatedObject.MouseUp += h,
                    h => AssociatedObject.MouseUp -= h);

            // Handlers added with handledEventsToo set to true still receive moves that a child
            // has marked handled.
            var move = Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(
                h => Root.AddHandler(System.Windows.UIElement.MouseMoveEvent, h, true),
                h => Root.RemoveHandler(System.Windows.UIElement.MouseMoveEvent, h));

            // Positions are relative to the element: a press at (10, 5) followed by a move to (30,
            // 8) yields the offset (20, 3).
            var moves =
                from args in left.Where(args => !args.EventArgs.Handled).Do(args => AssociatedObject.CaptureMouse())
                let initialPosition = args.EventArgs.GetPosition(AssociatedObject)
                from point in move.Finally(() => AssociatedObject.ReleaseMouseCapture()).TakeUntil(up)
                       .Select(args2 => args2.EventArgs.GetPosition(AssociatedObject))
                       .Select(newPosition => new Point(newPosition.X - initialPosition.X, newPosition.Y - initialPosition.Y ))
                select point;


            // An error raised in Do is logged and ends the subscription, so later drags are
            // ignored until Attach runs again.
            return moves
                .Do(Do)
                .Subscribe(
                    _ => { },
                    err => _log.Error("Error while moving", err));
        }
    }
}
