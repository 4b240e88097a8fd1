using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ApplicationFramework.Services.Messaging
{
    public class NotificationControl : Control
    {
        public NotificationControl()
        {
            // The look comes from the theme style keyed on this type.
            DefaultStyleKey = typeof(NotificationControl);
            // Handled clicks count too, and the click is not marked handled, so the balloon still
            // closes on it.
            AddHandler(MouseDownEvent, new MouseButtonEventHandler(OnClick), true);
        }

        private void OnClick(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as NotificationViewModel;
            if (viewModel != null && viewModel.ClickCommand != null && viewModel.ClickCommand.CanExecute(null))
            {
                viewModel.ClickCommand.Execute(null);
            }
        }
    }
}
