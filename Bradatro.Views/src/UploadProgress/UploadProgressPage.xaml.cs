/*
 * Builds its controls, then replaces the shell's inherited model with this page's registered view
 * model after navigation.
 */
using System.Windows.Controls;
using velneNex.Umbrella.Presentation.Light;

namespace Bradatro.Views.UploadProgress
{
    public partial class UploadProgressPage : Page
    {
        public UploadProgressPage()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
