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
    /// <summary>What the screens ask of the user (the program's dialogs; 091's VitSettingsVm).</summary>
    public interface IUserInteractiveService
    {
        void ShowInfo(string text);

        /// <summary>The user's yes (true) or no to the question, in a dialog over the owner (the active window when null).</summary>
        bool GetUserConfirmation(string text, System.Windows.Window owner);
    }

    public class UserInteractiveService : IUserInteractiveService
    {
        public void ShowInfo(string text)
        {
            GUISDK.Controls.McMessageBox.ShowInfo((System.Windows.Window)null, text);
        }

        public bool GetUserConfirmation(string text, System.Windows.Window owner)
        {
            return GUISDK.Controls.McMessageBox.ConfirmDlg(owner, text);
        }
    }
}
