/*
 * Supplies two alarm grid texts; each getter hands its literal "GUI.AlarmGrid.*" key to
 * LocalizationManager.Instance.Translate on every read and stores nothing.
 */
namespace Localization.Strings
{
    public static partial class GUI
    {
        public static class AlarmGrid
        {
            public static string AlarmMonitorLabel
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmGrid.AlarmMonitorLabel"); }
            }
            public static string DetachViewer
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmGrid.DetachViewer"); }
            }
        }
    }
}
