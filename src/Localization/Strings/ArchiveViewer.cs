/*
 * Holds the localized menu items, dialog filters and labels of the archive viewer, each a getter
 * that returns LocalizationManager.Instance.Translate for a key of the form "GUI.ArchiveViewer."
 * followed by the property name.
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class ArchiveViewer {
            public static string AddArchiveMarkItem { get { return LocalizationManager.Instance.Translate("GUI.ArchiveViewer.AddArchiveMarkItem"); } }
            public static string Archive { get { return LocalizationManager.Instance.Translate("GUI.ArchiveViewer.Archive"); } }
            /// <summary>
            /// The three DialogFilter properties are separate keys, one per image format name: BMP,
            /// Jpeg and PNG.
            /// </summary>
            public static string DialogFilterBMP { get { return LocalizationManager.Instance.Translate("GUI.ArchiveViewer.DialogFilterBMP"); } }
            public static string DialogFilterJpeg { get { return LocalizationManager.Instance.Translate("GUI.ArchiveViewer.DialogFilterJpeg"); } }
            public static string DialogFilterPNG { get { return LocalizationManager.Instance.Translate("GUI.ArchiveViewer.DialogFilterPNG"); } }
            public static string Fragments { get { return LocalizationManager.Instance.Translate("GUI.ArchiveViewer.Fragments"); } }
            public static string ViewMarksInArchiveItem { get { return LocalizationManager.Instance.Translate("GUI.ArchiveViewer.ViewMarksInArchiveItem"); } }
            public static string ZoomItem { get { return LocalizationManager.Instance.Translate("GUI.ArchiveViewer.ZoomItem"); } }
            public static string PlayWithoutSkipFrames { get { return LocalizationManager.Instance.Translate("GUI.ArchiveViewer.PlayWithoutSkipFrames"); } }
            public static string Description { get { return LocalizationManager.Instance.Translate("GUI.ArchiveViewer.Description"); } }
            /// <summary>
            /// Seconds here looks up "GUI.ArchiveViewer.Seconds", distinct from
            /// "GUI.AviConverter.Seconds", so the same word can be translated per window.
            /// </summary>
            public static string Seconds { get { return LocalizationManager.Instance.Translate("GUI.ArchiveViewer.Seconds"); } }
        }
    }
}
