using System.Windows.Controls;

namespace Bradatro.Views.Tray
{
    /// <summary>
    /// The tray icon and its menu, bound to the shell view model's tray. The control is never
    /// shown in a window, so the icon gets the data context directly and is created at once.
    /// </summary>
    public partial class Tray : UserControl
    {
        public Tray()
        {
            InitializeComponent();

            DataContextChanged += (s, e) => Icon.DataContext = e.NewValue;
            Icon.ForceCreate(false);
        }
    }
}
