/*
 * Holds the localized texts of CrowdCounter in two nested classes, whose keys add the nested class
 * name, as in "GUI.CrowdCounter.MainWindowCC.ZoneSelect".
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class CrowdCounter {
            public static partial class ClientMenuItemCC {
                /// <summary>
                /// ItemName and Title are two keys under ClientMenuItemCC, so the two texts can
                /// differ.
                /// </summary>
                public static string ItemName { get { return LocalizationManager.Instance.Translate("GUI.CrowdCounter.ClientMenuItemCC.ItemName"); } }
                public static string Title { get { return LocalizationManager.Instance.Translate("GUI.CrowdCounter.ClientMenuItemCC.Title"); } }
            }
            public static partial class MainWindowCC {
                public static string ButtonBuildReport { get { return LocalizationManager.Instance.Translate("GUI.CrowdCounter.MainWindowCC.ButtonBuildReport"); } }
                public static string ZoneSelect { get { return LocalizationManager.Instance.Translate("GUI.CrowdCounter.MainWindowCC.ZoneSelect"); } }
            }
        }
    }
}
