/*
 * Builds its controls and gets its registered view model once navigated.
 */
using System.Windows.Controls;

namespace Bradatro.Views.Quality
{
    public partial class QualityPage : Page
    {
        public QualityPage()
        {
            InitializeComponent();
            this.AttachViewModel();
        }
    }
}
