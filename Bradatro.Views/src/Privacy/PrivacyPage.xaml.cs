/*
 * Loads its controls, then takes its registered view model after navigation.
 */
using System.Windows.Controls;

namespace Bradatro.Views.Privacy
{
    public partial class PrivacyPage : Page
    {
        public PrivacyPage()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
