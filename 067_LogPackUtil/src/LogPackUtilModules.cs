using System.Windows;
using GUISDK;

namespace LogPackUtil
{
    /// <summary>The log viewer's services (LogViewService makes its window itself): it registers nothing.</summary>
    internal class LogViewerModule : RegistrationModule
    {
    }

    /// <summary>The program's folders (Gardalor.Util.Path reads them itself): it registers nothing.</summary>
    internal class PathModule : RegistrationModule
    {
    }

    /// <summary>The utility's window: the pack view (LogPackUtilView) in a window of its own.</summary>
    public partial class LogPackUtilWindow : Window
    {
        public LogPackUtilWindow()
        {
            InitializeComponent();
        }
    }
}

namespace GUISDK
{
    /// <summary>What the screens ask of the user (the program's dialogs): 033's archive player shows its messages through it.</summary>
    public interface IUserInteractiveService
    {
        void ShowInfo(string message);
    }

    public class UserInteractiveService : IUserInteractiveService
    {
        /// <summary>The message in the SDK's message box over the program's main window.</summary>
        public void ShowInfo(string message)
        {
            Controls.McMessageBox.ShowInfo(System.Windows.Application.Current?.MainWindow, message);
        }
    }
}
