/*
 * The Account page, which loads its XAML and then calls AttachViewModel.
 */
using System.Windows.Controls;

namespace Bradatro.Views.Account
{
    public partial class AccountPage : Page
    {
        public AccountPage()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
