/*
 * Supplies the localized strings grouped under SecObjectSettingsEditor as static, get-only
 * properties. Each getter forwards the literal key Configurator.SecObjectSettingsEditor plus its
 * own property name to LocalizationManager.Instance.Translate. Unlike ScheduledTasksControl, this
 * nested class is not declared partial, so the language requires all of its members to be in this
 * single declaration. No value is cached, so each read makes its own Translate call.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static class SecObjectSettingsEditor
        {
            /// <summary>
            /// The five properties ending in Confirm, from ApplyAnalyseSettingsConfirm to
            /// ApplyScheduleSettingsConfirm, each read their own key. None shares or derives a
            /// value from another.
            /// </summary>
            public static string ApplyAnalyseSettingsConfirm
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.ApplyAnalyseSettingsConfirm"); }
            }
            public static string ApplyArchiveSettingsConfirm
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.ApplyArchiveSettingsConfirm"); }
            }
            public static string ApplyChannelConnectionSettingsConfirm
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.ApplyChannelConnectionSettingsConfirm"); }
            }
            public static string ApplyScenariosConfirm
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.ApplyScenariosConfirm"); }
            }
            public static string ApplyScheduleSettingsConfirm
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.ApplyScheduleSettingsConfirm"); }
            }
            /// <summary>
            /// The FaceDetectionQuality keys are declared in the order Middle, then the base name,
            /// then Low. Lookup depends only on each literal, so reordering these properties
            /// changes nothing at runtime.
            /// </summary>
            public static string FaceDetectionQualityMiddle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.FaceDetectionQualityMiddle"); }
            }
            public static string FaceDetectionQuality
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.FaceDetectionQuality"); }
            }
            public static string FaceDetectionQualityLow
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.FaceDetectionQualityLow"); }
            }
            public static string AlternativeStreamFormatSelection
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.AlternativeStreamFormatSelection"); }
            }
            /// <summary>
            /// The literal keeps the property's spelling Shedule, and the same holds for
            /// RecordBySheduleWndTitle. The keys containing Shedule and the RecordBySchedule key
            /// below are different strings and reach different entries.
            /// </summary>
            public static string RecordBySheduleTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.RecordBySheduleTitle"); }
            }
            public static string RecordBySheduleWndTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.RecordBySheduleWndTitle"); }
            }
            /// <summary>
            /// This key is spelled Schedule, unlike the two keys above it. Translate receives the
            /// exact literal, so these names are not interchangeable.
            /// </summary>
            public static string RecordBySchedule
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.RecordBySchedule"); }
            }
            public static string EditWithDifferentSchedules
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.EditWithDifferentSchedules"); }
            }
            public static string EditWithDifferentSchedulesTitle
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.EditWithDifferentSchedulesTitle"); }
            }
            public static string LimitArchiveRecordSpeed
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.LimitArchiveRecordSpeed"); }
            }
            public static string GeoSettingsQuestion
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.GeoSettingsQuestion"); }
            }
            public static string GeoData
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.GeoData"); }
            }
            public static string TimeZone
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.TimeZone"); }
            }
            /// <summary>
            /// The last getter follows the same pattern: one Translate call per read, with its
            /// result returned unchanged.
            /// </summary>
            public static string FolderToSave
            {
                get { return LocalizationManager.Instance.Translate("Configurator.SecObjectSettingsEditor.FolderToSave"); }
            }
        }
    }
}
