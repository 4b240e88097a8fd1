/*
 * Builds its controls, then swaps in this page type's registered view model once navigation
 * completes.
 */
using System.Windows.Controls;

namespace Bradatro.Views.FirstUx
{
    public partial class FirstUxShellPage : Page
    {
        public FirstUxShellPage()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
