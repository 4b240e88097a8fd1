using System.Windows.Input;

namespace ApplicationFramework.Services.Messaging
{
    /// <summary>
    /// A tray notice; ClickCommand, when given, runs when the notice is clicked.
    /// </summary>
    public class NotificationViewModel
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public ICommand ClickCommand { get; set; }
    }
}
