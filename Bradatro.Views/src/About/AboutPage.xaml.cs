/*
 * The About page, which loads its XAML and then calls AttachViewModel.
 */
using System.Windows.Controls;

namespace Bradatro.Views.About
{
    public partial class AboutPage : Page
    {
        public AboutPage()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
