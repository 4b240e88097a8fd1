using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Bradatro.Presentation.Shell;
using velneNex.Umbrella.Extensions;

namespace Bradatro.Views
{
    /// <summary>
    /// The main window. Closing it hides it to the tray through the shell view model; only
    /// ForceQuit really closes it. It is shown whenever the shell view model is on a page and
    /// hidden on the empty page.
    /// </summary>
    public partial class Shell : Window
    {
        public static readonly DependencyProperty IsLoggedInProperty =
            DependencyProperty.Register("IsLoggedIn", typeof(bool), typeof(Shell), new PropertyMetadata(false));

        private static readonly DependencyProperty IsShownProperty =
            DependencyProperty.Register("IsShown", typeof(bool), typeof(Shell), new PropertyMetadata(false, (d, e) => ((Shell)d).OnIsShownChanged((bool)e.NewValue)));

        private bool _forceQuit;

        public Shell()
        {
            InitializeComponent();

            SetBinding(IsShownProperty, new Binding("IsVisible"));
        }

        /// <summary>
        /// Set by the application on each mode change, from whatever thread the mode arrives on.
        /// </summary>
        public bool IsLoggedIn
        {
            get { return (bool)GetValue(IsLoggedInProperty); }
            set { Dispatcher.BeginInvoke(new Action(() => SetValue(IsLoggedInProperty, value))); }
        }

        public void ForceQuit()
        {
            _forceQuit = true;
            Close();
        }

        public void Unminimize()
        {
            Show();

            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (!_forceQuit)
            {
                e.Cancel = true;
                (DataContext as ShellViewModel).Maybe(vm => vm.Close.Execute(null));
            }
        }

        private void OnIsShownChanged(bool isShown)
        {
            if (isShown)
            {
                Unminimize();
            }
            else
            {
                Hide();
            }
        }
    }
}
