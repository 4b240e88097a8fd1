using System.Windows.Controls;
using System.Windows.Input;

namespace ApplicationFramework.Views.Behaviors.KeyboardBehaviors
{
    /// <summary>
    /// Runs Command when Enter is pressed in the control, when the command allows it.
    /// </summary>
    public class KeyboardEnterCommandBehavior
    {
        public KeyboardEnterCommandBehavior(Control control)
        {
            control.KeyDown += OnKeyDown;
        }

        public ICommand Command { get; set; }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }
}
