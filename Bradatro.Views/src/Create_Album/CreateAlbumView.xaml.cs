using System.Windows.Controls;

namespace Bradatro.Views.Create_Album
{
    /// <summary>
    /// The create-album dialog; the messaging service gives it its view model.
    /// </summary>
    public partial class CreateAlbumView : UserControl
    {
        public CreateAlbumView()
        {
            InitializeComponent();
        }
    }
}
