using System.Windows.Controls;
using System.Windows.Input;

namespace ApplicationFramework.Views.Behaviors.KeyboardBehaviors
{
    /// <summary>
    /// Runs Command with CommandParameter on every key release in the text box, when the command
    /// allows it.
    /// </summary>
    public class KeyUpCommandBehavior
    {
        public KeyUpCommandBehavior(TextBox textBox)
        {
            textBox.KeyUp += OnKeyUp;
        }

        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
