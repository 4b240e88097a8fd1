/*
 * Builds its controls, then takes the view model registered for this page's type after navigation.
 */
using System.Windows.Controls;

namespace Bradatro.Views.FirstUx
{
    public partial class FirstUxStep1Page : Page
    {
        public FirstUxStep1Page()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
