/*
 * Builds its controls, then gets this page type's registered view model when navigation finishes.
 */
using System.Windows.Controls;

namespace Bradatro.Views.FirstUx
{
    public partial class FirstUxStep3Page : Page
    {
        public FirstUxStep3Page()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
