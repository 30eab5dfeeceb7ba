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
    /// <summary>What the screens ask of the user (the program's dialogs); none of its members is called yet.</summary>
    public interface IUserInteractiveService
    {
    }

    public class UserInteractiveService : IUserInteractiveService
    {
    }
}
