/*
 * Supplies the ten translated texts of the archive marks window, read on every access through
 * LocalizationManager.Instance.Translate with literal "GUI.ArchiveMarksWindow.*" keys.
 */
namespace Localization.Strings
{
    public static partial class GUI
    {
        /// <summary>
        /// Most member names repeat those of ArchiveEventsWindow, but every key here carries the
        /// ArchiveMarksWindow segment, so a caller that switches class reads a different
        /// translation entry.
        /// </summary>
        public static class ArchiveMarksWindow
        {
            public static string Alarm
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksWindow.Alarm"); }
            }
            public static string ChannelName
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksWindow.ChannelName"); }
            }
            public static string EventName
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksWindow.EventName"); }
            }
            public static string EventTime
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksWindow.EventTime"); }
            }
            public static string No
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksWindow.No"); }
            }
            public static string OpenInArchive
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksWindow.OpenInArchive"); }
            }
            /// <summary>
            /// Searching and SearchResults are fetched anew on each read, so a caller that shows
            /// one and then the other makes two separate Translate calls.
            /// </summary>
            public static string Searching
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksWindow.Searching"); }
            }
            public static string SearchResults
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksWindow.SearchResults"); }
            }
            /// <summary>
            /// WindowTitle has no counterpart in ArchiveEventsWindow; it resolves
            /// "GUI.ArchiveMarksWindow.WindowTitle".
            /// </summary>
            public static string WindowTitle
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksWindow.WindowTitle"); }
            }
            public static string Yes
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveMarksWindow.Yes"); }
            }
        }
    }
}
