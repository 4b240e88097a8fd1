/*
 * A templated prompt control that puts keyboard focus in its text box part once it is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Services.Messaging.Prompt
{
    [TemplatePart(Name = TextBoxPartName, Type = typeof(UIElement))]
    public class PromptControl : Control
    {
        public const string TextBoxPartName = "PART_TextBox";

        private UIElement _textBox;

        public PromptControl()
        {
            DefaultStyleKey = typeof(PromptControl);
            // An element can take focus only once it is in the visual tree.
            Loaded += (snd, e) => _textBox.Maybe(t => t.Focus());
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The part is optional: if the template lacks it or it is not a UIElement, _textBox
            // stays null and the Loaded handler skips the focus.
            _textBox = GetTemplateChild(TextBoxPartName) as UIElement;
        }
    }
}
