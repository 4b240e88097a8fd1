/*
 * An empty page, which loads its XAML and then calls AttachViewModel.
 */
using System.Windows.Controls;

namespace Bradatro.Views
{
    public partial class EmptyPage : Page
    {
        public EmptyPage()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
