/*
 * Exposes localized captions for the archive search filters and search results as read-only static
 * properties, each of which calls LocalizationManager.Instance.Translate with a fixed dotted key
 * and returns its result. The key text repeats the nesting of the classes below, starting at GUI,
 * followed by the property name, so the class path and the key stay in step only by hand. No value
 * is stored here: every read of a property runs Translate again. All classes are partial, so other
 * files can add members to the same GUI and ArchiveSearch classes.
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class ArchiveSearch {
            public static partial class Filters {
                public static partial class ColorSearch {
                    /// <summary>
                    /// Fill, Pen and Add share the ColorSearch prefix, so their keys differ only in
                    /// the last segment; Fill, for example, looks up
                    /// "GUI.ArchiveSearch.Filters.ColorSearch.Fill".
                    /// </summary>
                    public static string Fill { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.ColorSearch.Fill"); } }
                    public static string Pen { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.ColorSearch.Pen"); } }
                    public static string Add { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.ColorSearch.Add"); } }
                }
                public static partial class FaceSearch {
                    /// <summary>
                    /// Several filter classes each declare a SearchFilterName, and the enclosing
                    /// class name in the key keeps them apart: FaceSearch reads
                    /// "GUI.ArchiveSearch.Filters.FaceSearch.SearchFilterName" while SizeSearch,
                    /// LineCrossSearch and the others read their own keys.
                    /// </summary>
                    public static string SearchFilterName { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.FaceSearch.SearchFilterName"); } }
                }
                public static partial class InterCameraSearch {
                    public static string SearchFilterName { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.InterCameraSearch.SearchFilterName"); } }
                }
                public static partial class LineCrossSearch {
                    public static string SearchFilterName { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.LineCrossSearch.SearchFilterName"); } }
                }
                public static partial class PositionSearch {
                    public static string SearchFilterName { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.PositionSearch.SearchFilterName"); } }
                }
                public static partial class ProportionSearch {
                    public static string SearchFilterName { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.ProportionSearch.SearchFilterName"); } }
                }
                public static partial class SearchObjectsTypes {
                    public static string PeopleSearchObjectType { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SearchObjectsTypes.PeopleSearchObjectType"); } }
                    public static string CarSearchObjectType { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SearchObjectsTypes.CarSearchObjectType"); } }
                    public static string AnyObjectSearchObjectType { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SearchObjectsTypes.AnyObjectSearchObjectType"); } }
                    public static string SomethingElseSearchObjectType { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SearchObjectsTypes.SomethingElseSearchObjectType"); } }
                    public static string AutoPlateSearchObjectType { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SearchObjectsTypes.AutoPlateSearchObjectType"); } }
                }
                public static partial class SizeSearch {
                    public static string SearchFilterName { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SizeSearch.SearchFilterName"); } }
                    /// <summary>
                    /// Minimum and Maximum resolve to
                    /// "GUI.ArchiveSearch.Filters.SizeSearch.Minimum" and
                    /// "GUI.ArchiveSearch.Filters.SizeSearch.Maximum"; the key is a literal, so
                    /// renaming a property leaves the lookup unchanged.
                    /// </summary>
                    public static string Minimum { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SizeSearch.Minimum"); } }
                    public static string Maximum { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.Filters.SizeSearch.Maximum"); } }
                }
            }
            public static partial class SearchResultsVM {
                /// <summary>
                /// SearchResultsVM sits beside Filters rather than inside it, so its key has no
                /// Filters segment: "GUI.ArchiveSearch.SearchResultsVM.TracknameCaption".
                /// </summary>
                public static string TracknameCaption { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearch.SearchResultsVM.TracknameCaption"); } }
            }
        }
    }
}
