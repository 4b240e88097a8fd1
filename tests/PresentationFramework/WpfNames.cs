// Tests only: under Mono there is no PresentationFramework, and contracts the tests must implement or pass through
// name some of its types: the message-box enums (IMessagingService), FrameworkElement (the constraint on
// IAsyncMessagingService.Register) and the navigation event arguments (INavigationController's events). Without
// them Mono refuses those classes, or crashes on IAsyncMessagingService, so the tests' doubles could not exist.
// Application, Window and UserControl are the types of BradatroDesktopApplication's fields (the shell and the tray),
// so that Mono loads the class whose StartBackgroundServices the start test calls.
// Only these names are given, with nothing behind them; the rest of WPF stays missing.
namespace System.Windows
{
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNoCancel = 3, YesNo = 4 }

    public class FrameworkElement
    {
    }

    public class Application
    {
    }

    public class Window
    {
    }
}

namespace System.Windows.Controls
{
    public class UserControl
    {
    }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode { New = 0, Back = 1, Forward = 2, Refresh = 3 }

    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigatingCancelEventArgs : ComponentModel.CancelEventArgs
    {
    }
}
