/*
 * Returns the doorphone log caption from Translate under the key
 * "GUI.DoorphoneLog.DoorphoneLogCaption".
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class DoorphoneLog {
            public static string DoorphoneLogCaption { get { return LocalizationManager.Instance.Translate("GUI.DoorphoneLog.DoorphoneLogCaption"); } }
        }
    }
}
