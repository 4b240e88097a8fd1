/*
 * A behavior that runs FocusCommand, with a null parameter, each time the application is
 * activated. The subscription returned from Attach removes the Activated handler when it is
 * disposed.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Views.Behaviors;

namespace ApplicationFramework.Views.Behaviors
{
    public class ApplicationFocusBehavior : velneNex.Umbrella.Views.Behaviors.AutoDisposableBehaviorBase<UIElement>
    {
        public static readonly DependencyProperty FocusCommandProperty =
            DependencyProperty.Register("FocusCommand", typeof(ICommand), typeof(ApplicationFocusBehavior), new PropertyMetadata(null));

        public ICommand FocusCommand
        {
            get { return (ICommand)GetValue(FocusCommandProperty); }
            set { SetValue(FocusCommandProperty, value); }
        }

        protected override IDisposable Attach()
        {
            // Application.Current is read both when the handler is added and when it is removed.
            var focusObservable = Observable.FromEventPattern<EventHandler, EventArgs>(h => Application.Current.Activated += h, h => Application.Current.Activated -= h);

            // An exception from the command ends the subscription and is logged, after which later
            // activations no longer run the command.
            return focusObservable.Do(_ =>
            {
                // The command is read at each activation, so a rebound command takes effect, and
                // it is skipped when CanExecute returns false.
                if (FocusCommand != null && FocusCommand.CanExecute(null))
                    FocusCommand.Execute(null);
            })
            .Subscribe(_ => { },
                e => this.Log().Error("Could not execute click command {0}".InvariantCultureFormat(FocusCommand.ToString()), e));
        }
    }
}
