/*
 * Shows desktop open-file and folder-browse dialogs and returns the user's choice as storage
 * objects. Each method builds its dialog when called, but the dialog is shown inside the delegate
 * passed to AsyncValue.DeferredStart together with the dispatcher scheduler. A cancelled file
 * dialog yields an empty array, and a cancelled folder dialog yields null. The injected schedulers
 * are passed on to every StorageFile and StorageFolder this service creates.
 */
using System.Linq;
using ApplicationFramework.Storage;
using ApplicationFramework.Storage.Service;
using Microsoft.Win32;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using System.Windows.Forms;
using velneNex.Umbrella.Services.Diagnostics;

namespace ApplicationFramework.Presentation.FileSelection
{
    public class FileSelectionService : IFileSelectionService
    {
        /// <summary>
        /// Supplies the dispatcher used to show the dialogs and is handed to each storage object
        /// created.
        /// </summary>
        private readonly ISchedulers _schedulers;

        public FileSelectionService(ISchedulers schedulers)
        {
            _schedulers = schedulers;
        }

        public IAsyncValue<IStorageFile[]> GetFiles()
        {
            //This dialog is configured for image files.
            var dialog = new Microsoft.Win32.OpenFileDialog
                {
                        CheckFileExists = true,
                        Multiselect = true,
                        ShowReadOnly = true,
                        CheckPathExists = true,
                        Filter = "Image Files(*.BMP;*.JPG;*.GIF)|*.BMP;*.JPG;*.GIF",
                        DereferenceLinks = true,
                };

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel, which gives an empty array rather than null.
            return AsyncValue.DeferredStart(() => dialog.ShowDialog() == true
                ? dialog.FileNames.Select(a => new StorageFile(_schedulers, a)).ToArray()
                : new IStorageFile[0],
                _schedulers.Dispatcher);
        }

        /// <summary>
        /// The filter must use the OpenFileDialog format of description and patterns separated by
        /// bars; apart from that filter, this works the same as the parameterless overload.
        /// </summary>
        public IAsyncValue<IStorageFile[]> GetFiles(string filter)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                CheckFileExists = true,
                Multiselect = true,
                ShowReadOnly = true,
                CheckPathExists = true,
                Filter = filter,
                DereferenceLinks = true,
            };

            return AsyncValue.DeferredStart(() => dialog.ShowDialog() == true
                ? dialog.FileNames.Select(a => new StorageFile(_schedulers, a)).ToArray()
                : new IStorageFile[0],
                _schedulers.Dispatcher);
        }

        public IAsyncValue<IStorageFolder> GetFolder()
        {
            // Uses the Windows Forms folder dialog, whose result is a DialogResult rather than a
            // nullable bool.
            var dialog = new FolderBrowserDialog()
            {
                ShowNewFolderButton = true
            };

            return AsyncValue.DeferredStart<IStorageFolder>(() =>
                {
                    var result = dialog.ShowDialog();
                    // Any result other than OK, such as Cancel, returns null, so callers must
                    // check for null.
                    if (result == DialogResult.OK)
                    {
                        return new StorageFolder(_schedulers, dialog.SelectedPath);
                    }
                    else
                    {
                        return null;
                    }
                },
                _schedulers.Dispatcher);
        }
    }
}
