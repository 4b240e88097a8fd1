using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using ApplicationFramework.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Views.Behaviors;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Views.Behaviors
{
    /// <summary>
    /// This behavior allows to drop a set of files to a panel.
    /// </summary>
    public class DragAndDropBehaviorBase : AutoDisposableBehaviorBase<UIElement>
    {
        private static ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Defines the dependency property to set the handler which gets called after a group of files was dropped.
        /// </summary>
        public static readonly DependencyProperty DropCommandProperty =
            DependencyProperty.Register("DropCommand",
                                        typeof(ICommand),
                                        typeof(DragAndDropBehaviorBase),
                                        new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the drop command. Defines what should happen after the user has dropped a group of files.
        /// </summary>
        /// <value>The files dropped command.</value>
        public ICommand DropCommand
        {
            get
            {
                return (ICommand)GetValue(DropCommandProperty);
            }
            set
            {
                SetValue(DropCommandProperty, value);
            }
        }

        /// <summary>
        /// Attach the behavior to the object.
        /// </summary>
        /// <remarks>Must be implemented by derived class.</remarks>
        protected override IDisposable Attach()
        {
            // Without AllowDrop the element never raises DragOver or Drop, so nothing below would
            // fire.
            AssociatedObject.AllowDrop = true;

            // All three drag events are marked handled, so parent elements do not process them
            // too.
            var dragOver = Observable.FromEventPattern<System.Windows.DragEventHandler, System.Windows.DragEventArgs>(h => AssociatedObject.DragOver += h, h => AssociatedObject.DragOver -= h).MarkHandled();
            var dragLeave = Observable.FromEventPattern<DragEventHandler, DragEventArgs>(h => AssociatedObject.DragLeave += h, h => AssociatedObject.DragLeave -= h).MarkHandled();
            var drop = Observable.FromEventPattern<System.Windows.DragEventHandler, System.Windows.DragEventArgs>(h => AssociatedObject.Drop += h, h => AssociatedObject.Drop -= h).MarkHandled();

            return dragOver
                // Do we have an array of file names?
                .Do(args =>
                        {
                            // Passing true allows converted formats, so any data that can be
                            // turned into a file-name list counts as files.
                            var fileNames = args.EventArgs.Data.GetData(DataFormats.FileDrop, true) as string[];
                            // The cursor shows Copy only for file lists the command accepts.
                            // DropCommand must be set before a drag begins, otherwise this line
                            // throws.
                            args.EventArgs.Effects = fileNames != null && DropCommand.CanExecute(fileNames) ? DragDropEffects.Copy : DragDropEffects.None;
                        })
                // After drag over until dragleave start the observation of the drop event.
                .Select(
                    _ => drop
                        // End after first value or when dragleave occures
                        .Take(1, Scheduler.Immediate)
                        .TakeUntil(dragLeave))
                .Switch()
                .Select(args => args.EventArgs.Data.GetData(DataFormats.FileDrop, true) as string[])
                .Where(fileNames => DropCommand.CanExecute(fileNames))
                .Do(fileNames => DropCommand.Execute(fileNames))
                .Subscribe(_ => _log.Debug("Files have been dropped"), e => _log.Error("Drop failed", e));

        }
    }
}
