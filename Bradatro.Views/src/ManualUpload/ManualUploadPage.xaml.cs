/*
 * Builds its controls and, once its registered view model arrives, attaches drag-and-drop that
 * hands dropped files to that model's DropFilesCommand.
 */
using System.Windows.Controls;
using ApplicationFramework.Views.Behaviors;
using Bradatro.Presentation.ManualUpload;

namespace Bradatro.Views.ManualUpload
{
    public partial class ManualUploadPage : Page
    {
        public ManualUploadPage()
        {
            InitializeComponent();
            this.AttachViewModel(vm => new DragAndDropBehaviorBase { DropCommand = ((ManualUploadViewModel)vm).DropFilesCommand }.Attach(this));
        }
    }
}
