using System.Windows;

namespace Gardalor.GUI.MainWindow
{
    /// <summary>
    /// The program's main window: the bridge has none of its own (it lives in the tray; its windows only hide when
    /// closed), so the program ends only when it is told to (the tray's exit item).
    /// </summary>
    public static class WindowsManager
    {
        public static void ShowAndRegistrMainWindow()
        {
            System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }
    }
}
