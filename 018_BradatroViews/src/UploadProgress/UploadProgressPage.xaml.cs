using System.Windows.Controls;
using Bradatro.Presentation.UploadProgress;
using velneNex.Umbrella.Presentation.Light;

namespace Bradatro.Views.UploadProgress
{
    public partial class UploadProgressPage : Page
    {
        public UploadProgressPage()
        {
            InitializeComponent();
            this.AttachViewModel();
            // The pending list is not a child of the page's model, so it gets the page as its view
            // here; its pages load once the view is loaded.
            ((UploadProgressViewModel)DataContext).PendingTransfers.View = new GenericView(this);
        }
    }
}
