/*
 * Menu entry that opens the plate recognition main window and keeps at most one open window.
 * Initialize stores the host tool set and its editing permission, which is passed to each window
 * that OnClicked creates. A hidden or closed window is replaced by a new one, while a visible one
 * is restored and activated. The constructor publishes the latest instance through the static
 * Instance field, and Dispose closes the window.
 */
using PlateRecognition.Client.FileWindow;
using PlateRecognition.Common;
using Gardalor;
using System.Windows;

namespace PlateRecognition.Client.Visualisator
{
    public class PlateRecognitionMenuItem : ClientMenuItem
    {
        public static PlateRecognitionMenuItem Instance;
        private MainWindow _currMainWindow;

        public bool CanAccessEditingAnalystPluginsInClient { get; set; }

        public PlateRecognitionMenuItem()
        {
            Instance = this;
        }

        public MainWindow MainWindow
        {
            get { return _currMainWindow; }
        }

        public override void Initialize(IPluginToolSet toolSet)
        {
            PlateRecognitionCommon.HostToolSet = toolSet;
            CanAccessEditingAnalystPluginsInClient = toolSet.CanAccessEditingAnalystPluginsInClient;
        }

        public override string Name
        {
            get
            {
                return Localization.Strings.AutoVPRSPlugin.Header;
            }
        }

        public override void OnClicked()
        {
            // A window that is no longer visible, for example after the user closed it, is not
            // reused.
            if (_currMainWindow == null || _currMainWindow.IsVisible == false)
            {
                _currMainWindow = new MainWindow(CanAccessEditingAnalystPluginsInClient)
                {
                    Title = Localization.Strings.AutoVPRSPlugin.Header
                };

                _currMainWindow.Show();
            }
            else
            {
                _currMainWindow.WindowState = WindowState.Normal;
                _currMainWindow.Activate();
            }
        }

        public override void Dispose()
        {
            if (_currMainWindow == null)
                return;

            _currMainWindow.Close();
            _currMainWindow = null;
        }
    }
}
