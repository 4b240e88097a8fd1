/*
 * A templated WPF control that moves keyboard focus to its password part once it has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Services.Messaging.PasswordPrompt
{
    [TemplatePart(Name = PasswordBoxPartName, Type = typeof (UIElement))]
    public class PasswordPromptControl : Control
    {
        public const string PasswordBoxPartName = "PART_PasswordBox";

        private UIElement _passwordBox;

        public PasswordPromptControl()
        {
            // Points theme style lookup at this type, which supplies the template that
            // OnApplyTemplate reads.
            DefaultStyleKey = typeof (PasswordPromptControl);
            Loaded += (snd, e) => _passwordBox.Maybe(p => p.Focus());
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Falling back to a new Border keeps the field non-null when the template lacks
            // PART_PasswordBox, so the Loaded handler still has an element to call Focus on.
            _passwordBox = (GetTemplateChild(PasswordBoxPartName) as UIElement ?? new Border());
        }
    }
}
