/*
 * Describes a file selection whose model is the sequence of chosen files. It uses only the first
 * file for the single-file properties.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Presentation
{
    public class OpenFileViewModel : ViewModel<IEnumerable<FileInfo>>
    {
        public string Filter { get; set; }

        public bool MultiSelect { get; set; }

        public FileInfo File
        {
            // With several files selected, only the first one is reported.
            get { return Model.FirstOrDefault(); }
        }

        public bool HasContent
        {
            get { return File != null; }
        }

        public byte[] Content
        {
            // The file is read again on every access. An empty array stands for no selection.
            get { return File == null ? new byte[0] : File.ReadBytes(); }
        }
    }
}
