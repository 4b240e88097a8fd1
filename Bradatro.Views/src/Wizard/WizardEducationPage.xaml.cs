/*
 * Builds its controls, then receives this page type's registered view model once navigation
 * completes.
 */
using System.Windows.Controls;

namespace Bradatro.Views.Wizard
{
    public partial class WizardEducationPage : Page
    {
        public WizardEducationPage()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
