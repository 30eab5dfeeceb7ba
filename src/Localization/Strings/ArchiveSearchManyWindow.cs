/*
 * Supplies the localized texts for the archive search window across many channels: column
 * captions, status messages, pattern search choices, quick time span options and action labels.
 * Each property is a getter that passes the literal key "GUI.ArchiveSearchManyWindow." plus its
 * own name to LocalizationManager.Instance.Translate and returns whatever comes back, with no
 * caching, checking or fallback in this class. Because the key is written out as text, renaming a
 * property does not rename its key, and a new property needs a key typed to match its name.
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class ArchiveSearchManyWindow {
            /// <summary>
            /// Archive here reads "GUI.ArchiveSearchManyWindow.Archive", a different key from the
            /// Archive property of ArchiveViewer, so the two can carry different wording.
            /// </summary>
            public static string Archive { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.Archive"); } }
            public static string ChannelName { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.ChannelName"); } }
            public static string ChannelsLimitFound { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.ChannelsLimitFound"); } }
            public static string ChoosingMinimalSizeOfObjects { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.ChoosingMinimalSizeOfObjects"); } }
            /// <summary>
            /// The key spells the last segment exactly as the property does,
            /// "GUI.ArchiveSearchManyWindow.ChossingMaximalSizeOfObjects"; editing the property
            /// name leaves this literal as it is.
            /// </summary>
            public static string ChossingMaximalSizeOfObjects { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.ChossingMaximalSizeOfObjects"); } }
            public static string GoToFrame { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.GoToFrame"); } }
            /// <summary>
            /// NoChannelsSelected, NoFaceChannelsSelected and SomeNonFaceChannelsSelected are three
            /// separate keys, so each channel selection case gets its own message.
            /// </summary>
            public static string NoChannelsSelected { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.NoChannelsSelected"); } }
            public static string NoFaceChannelsSelected { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.NoFaceChannelsSelected"); } }
            public static string SearchCanceled { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.SearchCanceled"); } }
            public static string SearchCompleted { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.SearchCompleted"); } }
            public static string Searching { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.Searching"); } }
            public static string SetFilteringAsPattern { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.SetFilteringAsPattern"); } }
            public static string SomeNonFaceChannelsSelected { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.SomeNonFaceChannelsSelected"); } }
            public static string Timestamp { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.Timestamp"); } }
            /// <summary>
            /// PatternSearchCondition and the SimiliarToAny, SimiliarToAll and SimiliarToMost
            /// choices are each their own key; declaration order has no effect on lookup, so
            /// FilteringByProportions sitting between them changes nothing.
            /// </summary>
            public static string PatternSearchCondition { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.PatternSearchCondition"); } }
            public static string PatternSearchSimiliarToAny { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.PatternSearchSimiliarToAny"); } }
            public static string PatternSearchSimiliarToAll { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.PatternSearchSimiliarToAll"); } }
            public static string FilteringByProportions { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.FilteringByProportions"); } }
            public static string PatternSearchSimiliarToMost { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.PatternSearchSimiliarToMost"); } }
            public static string BeginSearch { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.BeginSearch"); } }
            public static string EndSearch { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.EndSearch"); } }
            public static string CrossCamSearch { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.CrossCamSearch"); } }
            public static string SearchConfig { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.SearchConfig"); } }
            public static string ShowOnPlan { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.ShowOnPlan"); } }
            public static string Delete { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.Delete"); } }
            public static string DeleteAll { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.DeleteAll"); } }
            public static string PatternSearchHint { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.PatternSearchHint"); } }
            public static string ResultGroup { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.ResultGroup"); } }
            public static string BeginObjectSearch { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.BeginObjectSearch"); } }
            public static string InfoMessageVMMessage { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.InfoMessageVMMessage"); } }
            /// <summary>
            /// Each quick time span option has two keys, a caption and a matching Hint: Search30Min
            /// reads "GUI.ArchiveSearchManyWindow.Search30Min" and Search30MinHint reads
            /// "GUI.ArchiveSearchManyWindow.Search30MinHint", and the 1, 2 and 4 hour options
            /// follow the same pairing.
            /// </summary>
            public static string Search30Min { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.Search30Min"); } }
            public static string Search30MinHint { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.Search30MinHint"); } }
            public static string Search1Hour { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.Search1Hour"); } }
            public static string Search1HourHint { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.Search1HourHint"); } }
            public static string Search2Hours { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.Search2Hours"); } }
            public static string Search2HoursHint { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.Search2HoursHint"); } }
            public static string Search4Hours { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.Search4Hours"); } }
            public static string Search4HoursHint { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.Search4HoursHint"); } }
            public static string SaveIndex { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.SaveIndex"); } }
            /// <summary>
            /// Every read of EmptyResults or TimeHeader calls Translate again, so the text is
            /// whatever Translate returns at that moment rather than a value fixed when the class
            /// was first used.
            /// </summary>
            public static string EmptyResults { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.EmptyResults"); } }
            public static string TimeHeader { get { return LocalizationManager.Instance.Translate("GUI.ArchiveSearchManyWindow.TimeHeader"); } }
        }
    }
}
