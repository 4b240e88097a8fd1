/*
 * Shows a file dialog configured from an OpenFileViewModel and, when the user confirms, stores the
 * chosen files as FileInfo objects in that model.
 */
using System.IO;
using System.Linq;

using Microsoft.Win32;

namespace velneNex.Umbrella.Presentation
{
    public class OpenFilePresenter
    {
        public OpenFileViewModel Model { get; set; }

        public bool? Show()
        {
            var dialog = new OpenFileDialog();

            dialog.Filter = Model.Filter;
            dialog.Multiselect = Model.MultiSelect;

            bool? result = dialog.ShowDialog();

            // Only a true result updates the model; on a cancelled or closed dialog the previous
            // selection is kept.
            if (result.GetValueOrDefault() && result.HasValue)
                Model.Model = dialog.FileNames.Select(x => new FileInfo(x)).ToArray();

            return result;
        }
    }
}
