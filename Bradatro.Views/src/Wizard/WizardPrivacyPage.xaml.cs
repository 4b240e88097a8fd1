/*
 * Builds its controls, then swaps in its registered view model when navigation finishes.
 */
using System.Windows.Controls;

namespace Bradatro.Views.Wizard
{
    public partial class WizardPrivacyPage : Page
    {
        public WizardPrivacyPage()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
