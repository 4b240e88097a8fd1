/*
 * Builds its controls and attaches its registered view model after navigation.
 */
using System.Windows.Controls;

namespace Bradatro.Views.Login
{
    public partial class LoginPage : Page
    {
        public LoginPage()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
