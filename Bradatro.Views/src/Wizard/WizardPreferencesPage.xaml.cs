/*
 * Loads its controls and, after navigation, takes the view model registered for its type.
 */
using System.Windows.Controls;

namespace Bradatro.Views.Wizard
{
    public partial class WizardPreferencesPage : Page
    {
        public WizardPreferencesPage()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
