/*
 * Returns the activity graph's CenterItem text from Translate under the key
 * "GUI.ExpertActivityGraph.CenterItem".
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class ExpertActivityGraph {
            public static string CenterItem { get { return LocalizationManager.Instance.Translate("GUI.ExpertActivityGraph.CenterItem"); } }
        }
    }
}
