/*
 * Declares a read-only title and a WPF bitmap icon for a header.
 */
using System.Windows.Media.Imaging;

namespace velneNex.Umbrella.Presentation
{
    public interface IHeaderViewModel
    {
        string Title { get; }
        BitmapImage Icon { get; }
    }
}
