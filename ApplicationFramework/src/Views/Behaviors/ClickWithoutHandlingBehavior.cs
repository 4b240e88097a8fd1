/*
 * Runs ClickCommand with a null parameter on every MouseDown of the element, for any button,
 * without marking the event handled. Through AutoDisposableLoadBehaviorBase, the handler is
 * removed on unload and added again on load.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Reactive.Linq;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Views.Behaviors
{
    public class ClickWithoutHandlingBehavior : AutoDisposableLoadBehaviorBase<FrameworkElement>
    {
        public static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(ClickWithoutHandlingBehavior), new PropertyMetadata(null));

        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        protected override IDisposable Attach()
        {
            var click = Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                 h => AssociatedObject.MouseDown += h,
                 h => AssociatedObject.MouseDown -= h);

            // An exception from the command is logged and ends this subscription until the next
            // Attach.
            return click.Do(_ =>
            {
                // CanExecute is checked on each press; a null command or a false result skips the
                // press.
                if (ClickCommand != null && ClickCommand.CanExecute(null))
                    ClickCommand.Execute(null);
            })
            .Subscribe(_ => { },
                e => this.Log().Error("Could not execute click command {0}".InvariantCultureFormat(ClickCommand.ToString()), e));
        }
    }
}
