/*
 * Builds its controls and gets the view model registered for this page's type after navigation.
 */
using System.Windows.Controls;

namespace Bradatro.Views.Wizard
{
    public partial class WizardQualityPage : Page
    {
        public WizardQualityPage()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
