/*
 * Builds its controls and, once its registered view model arrives, attaches drag-and-drop that
 * routes drops to the SynchronizableFolder's DropFoldersCommand.
 */
using System.Windows.Controls;
using ApplicationFramework.Views.Behaviors;
using Bradatro.Presentation.Preferences;

namespace Bradatro.Views.Preferences
{
    public partial class PreferencesPage : Page
    {
        public PreferencesPage()
        {
            InitializeComponent();
            this.AttachViewModel(vm => new DragAndDropBehaviorBase { DropCommand = ((PreferencesViewModel)vm).SynchronizableFolder.DropFoldersCommand }.Attach(this));
        }
    }
}
