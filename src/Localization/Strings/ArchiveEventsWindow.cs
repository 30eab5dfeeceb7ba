/*
 * Supplies the ten translated texts of the archive events window, including its grid column header
 * and Yes/No values, each looked up on every read with a literal "GUI.ArchiveEventsWindow.*" key.
 */
namespace Localization.Strings
{
    public static partial class GUI
    {
        public static class ArchiveEventsWindow
        {
            /// <summary>
            /// Each getter evaluates LocalizationManager.Instance anew, so the result comes from
            /// whatever instance that property returns at the moment of the read.
            /// </summary>
            public static string Alarm
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveEventsWindow.Alarm"); }
            }
            public static string ChannelName
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveEventsWindow.ChannelName"); }
            }
            public static string EventName
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveEventsWindow.EventName"); }
            }
            /// <summary>
            /// EventTime and GridTimeColumn are distinct keys, so changing one translation does not
            /// alter the other.
            /// </summary>
            public static string EventTime
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveEventsWindow.EventTime"); }
            }
            public static string GridTimeColumn
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveEventsWindow.GridTimeColumn"); }
            }
            /// <summary>
            /// No and Yes here read "GUI.ArchiveEventsWindow.No" and "GUI.ArchiveEventsWindow.Yes",
            /// which differ from the same-named members of ArchiveMarksWindow and ArchiveSearch, so
            /// each window's answers can be translated separately.
            /// </summary>
            public static string No
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveEventsWindow.No"); }
            }
            public static string OpenInArchive
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveEventsWindow.OpenInArchive"); }
            }
            public static string Searching
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveEventsWindow.Searching"); }
            }
            public static string SearchResults
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveEventsWindow.SearchResults"); }
            }
            public static string Yes
            {
                get { return LocalizationManager.Instance.Translate("GUI.ArchiveEventsWindow.Yes"); }
            }
        }
    }
}
