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
    /// <summary>What the screens ask of the user (the program's dialogs): 033's archive player shows its messages
    /// through it, 091's VitSettingsVm asks its questions.</summary>
    public interface IUserInteractiveService
    {
        void ShowInfo(string message);

        /// <summary>The user's yes (true) or no to the question, in a dialog over the owner (the active window when null).</summary>
        bool GetUserConfirmation(string text, System.Windows.Window owner);
    }

    public class UserInteractiveService : IUserInteractiveService
    {
        /// <summary>The message in the SDK's message box over the program's main window.</summary>
        public void ShowInfo(string message)
        {
            Controls.McMessageBox.ShowInfo(System.Windows.Application.Current?.MainWindow, message);
        }

        public bool GetUserConfirmation(string text, System.Windows.Window owner)
        {
            return GUISDK.Controls.McMessageBox.ConfirmDlg(owner, text);
        }
    }
}
