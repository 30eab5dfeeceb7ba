using System.Linq;
using System.Windows;

namespace GUISDK.Helpers
{
    /// <summary>Finds the client's windows a dialog is shown over.</summary>
    public static class AncestorHelper
    {
        /// <summary>The application's active window; its main window when none is active; null outside an application.</summary>
        public static Window FindActiveWindow()
        {
            var application = Application.Current;
            if (application == null)
                return null;
            return application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
        }
    }
}
