/*
 * Supplies thirteen alarm information texts, each fetched on every read by passing a literal
 * "GUI.AlarmInfo.*" key to LocalizationManager.Instance.Translate.
 */
namespace Localization.Strings
{
    public static partial class GUI
    {
        /// <summary>
        /// The class holds no fields or state; it only groups the getters so that the C# path
        /// GUI.AlarmInfo.X mirrors the dotted key "GUI.AlarmInfo.X".
        /// </summary>
        public static class AlarmInfo
        {
            /// <summary>
            /// The key is a hand-written literal, not derived from the property name, so renaming
            /// AlternativeVideo must be matched by hand in the string and in the translation
            /// entries.
            /// </summary>
            public static string AlternativeVideo
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.AlternativeVideo"); }
            }
            public static string CantConnectToUserJournal
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.CantConnectToUserJournal"); }
            }
            public static string ConnectionLost
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.ConnectionLost"); }
            }
            public static string ExternalAlarm
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.ExternalAlarm"); }
            }
            public static string Intercept
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.Intercept"); }
            }
            public static string IO
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.IO"); }
            }
            public static string MainVideo
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.MainVideo"); }
            }
            /// <summary>
            /// Motion and MotionDetector use separate keys, so their translations are looked up
            /// independently and may differ.
            /// </summary>
            public static string Motion
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.Motion"); }
            }
            public static string MotionDetector
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.MotionDetector"); }
            }
            public static string NoEventConnection
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.NoEventConnection"); }
            }
            public static string Sound
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.Sound"); }
            }
            /// <summary>
            /// SecondAlternativeVideo and ThirdAlternativeVideo are keys apart from
            /// AlternativeVideo; the caller decides which of the three to show.
            /// </summary>
            public static string SecondAlternativeVideo
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.SecondAlternativeVideo"); }
            }
            public static string ThirdAlternativeVideo
            {
                get { return LocalizationManager.Instance.Translate("GUI.AlarmInfo.ThirdAlternativeVideo"); }
            }
        }
    }
}
