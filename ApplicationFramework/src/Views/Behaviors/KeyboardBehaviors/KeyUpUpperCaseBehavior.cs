using System.Windows.Controls;
using System.Windows.Input;

namespace ApplicationFramework.Views.Behaviors.KeyboardBehaviors
{
    /// <summary>
    /// While IsUpperCase is set, the text box's text is upper-cased after each key release; the
    /// caret stays where it was.
    /// </summary>
    public class KeyUpUpperCaseBehavior
    {
        private readonly TextBox _textBox;

        public KeyUpUpperCaseBehavior(TextBox textBox)
        {
            _textBox = textBox;
            _textBox.KeyUp += OnKeyUp;
        }

        public bool IsUpperCase { get; set; }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            var upperCase = _textBox.Text.ToUpper();
            if (IsUpperCase && _textBox.Text != upperCase)
            {
                var caretIndex = _textBox.CaretIndex;
                _textBox.Text = upperCase;
                _textBox.CaretIndex = caretIndex;
            }
        }
    }
}
