/*
 * Supplies localized day names and interval labels for the day active interval selector; each
 * getter returns Translate for "GUI.DayActiveIntervalSelector." plus the property name.
 */
namespace Localization.Strings {
    public static partial class GUI {
        public static partial class DayActiveIntervalSelector {
            /// <summary>
            /// The days are declared in alphabetical order, not week order, and that order has no
            /// effect, since each property looks up only its own key; Monday, for example, reads
            /// "GUI.DayActiveIntervalSelector.Monday".
            /// </summary>
            public static string EveryDay { get { return LocalizationManager.Instance.Translate("GUI.DayActiveIntervalSelector.EveryDay"); } }
            public static string Friday { get { return LocalizationManager.Instance.Translate("GUI.DayActiveIntervalSelector.Friday"); } }
            public static string Monday { get { return LocalizationManager.Instance.Translate("GUI.DayActiveIntervalSelector.Monday"); } }
            public static string Saturday { get { return LocalizationManager.Instance.Translate("GUI.DayActiveIntervalSelector.Saturday"); } }
            public static string Sunday { get { return LocalizationManager.Instance.Translate("GUI.DayActiveIntervalSelector.Sunday"); } }
            public static string Thursday { get { return LocalizationManager.Instance.Translate("GUI.DayActiveIntervalSelector.Thursday"); } }
            public static string Tuesday { get { return LocalizationManager.Instance.Translate("GUI.DayActiveIntervalSelector.Tuesday"); } }
            public static string Wednesday { get { return LocalizationManager.Instance.Translate("GUI.DayActiveIntervalSelector.Wednesday"); } }
            /// <summary>
            /// DateTimeStart and DateTimeEnd, like FromA and ToB below, are separate keys, so the
            /// start and end labels of an interval are translated independently.
            /// </summary>
            public static string DateTimeStart { get { return LocalizationManager.Instance.Translate("GUI.DayActiveIntervalSelector.DateTimeStart"); } }
            public static string DateTimeEnd { get { return LocalizationManager.Instance.Translate("GUI.DayActiveIntervalSelector.DateTimeEnd"); } }
            public static string FromA { get { return LocalizationManager.Instance.Translate("GUI.DayActiveIntervalSelector.FromA"); } }
            public static string ToB { get { return LocalizationManager.Instance.Translate("GUI.DayActiveIntervalSelector.ToB"); } }
        }
    }
}
