/*
 * Loads its controls and, once navigated, receives the view model registered for its type.
 */
using System.Windows.Controls;

namespace Bradatro.Views.FirstUx
{
    public partial class FirstUxStep2Page : Page
    {
        public FirstUxStep2Page()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
