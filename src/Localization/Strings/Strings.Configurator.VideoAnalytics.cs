/*
 * Supplies the video-analytics texts, all as static getters that send a literal key
 * Configurator.VideoAnalytics.<property> to LocalizationManager.Instance.Translate and return the
 * answer unchanged. The class holds no fields, so nothing is cached and any read can happen at any
 * time. Most of the members follow a <Module>Info naming, one key per module, while the earlier
 * ones cover list captions and a letter subject. Several members have near-identical names or
 * summaries yet still map to distinct keys, so the exact key string, not the summary, decides
 * which entry is shown.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {   /// <summary>
        /// " Видеоаналитика
        /// </summary>
        public static class VideoAnalytics
        {
            /// <summary>
            /// Все аналитики
            /// </summary>
            public static string AllAnalytics
            {
                // AllAnalytics and AllAndAvailableModules carry the same summary but use different
                // keys, so the two can be translated differently and neither stands in for the
                // other.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.AllAnalytics"); }
            }
            /// <summary>
            /// Камеры с аналитиками извлекаемые из лицензии
            /// </summary>
            public static string CamerasWithAnalytic
            {
                // Its key differs from CamerasWithAnalytics below only by the trailing s; the two
                // are separate entries, and mixing them up picks the wrong text without any error
                // here.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.CamerasWithAnalytic"); }
            }
            /// <summary>
            /// Доступные:
            /// </summary>
            public static string EnabledCameras
            {
                // Plain lookup; the colon in the documented text, if kept, comes from the stored
                // entry rather than from this code.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.EnabledCameras"); }
            }
            /// <summary>
            /// Отчеты с аномалиями
            /// </summary>
            public static string ReportsWithAnalytic
            {
                // Like its neighbours, the result is fetched anew on each read.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.ReportsWithAnalytic"); }
            }            
            /// <summary>
            /// " Аналитические события и задачи
            /// </summary>
            public static string AnalyticsEventsTasks
            {
                // Independent key; nothing links it to the per-module Info entries below.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.AnalyticsEventsTasks"); }
            }            
            /// <summary>
            /// Все аналитики
            /// </summary>
            public static string AllAndAvailableModules
            {
                // See AllAnalytics: same summary, separate key, so changing one translation leaves
                // the other untouched.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.AllAndAvailableModules"); }
            }            
            /// <summary>
            /// Камеры с аналитиками
            /// </summary>
            public static string CamerasWithAnalytics
            {
                // Plural-key counterpart of CamerasWithAnalytic above.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.CamerasWithAnalytics"); }
            }            
            /// <summary>
            /// Доступны лицензированные модули
            /// </summary>
            public static string ActiveModules
            {
                // Only a caption lookup; the getter does not look at any licence data itself.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.ActiveModules"); }
            }            
            /// <summary>
            /// Отчет о {0} c объекта {1} с DeviceID {2} на сервере {3}
            /// </summary>
            public static string LetterSubject
            {
                // The documented text has four numbered placeholders, {0} to {3}; this getter
                // returns the raw string, so a caller formatting it has to pass four arguments in
                // that order, and a call with fewer would throw a FormatException from
                // string.Format.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.LetterSubject"); }
            }
            // localized
            public static string HeatMapsInfo
            {
                // From here on each module gets one <Module>Info key; adding a module means adding
                // another property of this shape with a matching key.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.HeatMapsInfo"); }
            }            
            // localized
            public static string MaskDetectorInfo
            {
                // One key per module; the getter returns the lookup result unchanged.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.MaskDetectorInfo"); }
            }            
            // localized
            public static string ShelfFullnessInfo
            {
                // Same <Module>Info pattern; no shared helper builds these keys, so each literal
                // has to be spelled correctly on its own.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.ShelfFullnessInfo"); }
            }            
            // localized
            public static string TrackerInfo
            {
                // Looked up afresh each time the property is read.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.TrackerInfo"); }
            }            
            // localized
            public static string ActivityMonitoringInfo
            {
                // Independent entry following the same key pattern.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.ActivityMonitoringInfo"); }
            }            
            // localized
            public static string PlateRecognitionInfo
            {
                // Same pattern; the key segment matches the property name exactly.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.PlateRecognitionInfo"); }
            }            
            // localized
            public static string QueueCounterInfo
            {
                // One lookup per read, with nothing cached in between.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.QueueCounterInfo"); }
            }            
            // localized
            public static string FaceRecognitionInfo
            {
                // Kept apart from FaceRecognitionVisitorStatisticsInfo and FaceDetectionInfo below
                // by its distinct key, even though the names overlap.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.FaceRecognitionInfo"); }
            }            
            // localized
            public static string PeopleCounterInfo
            {
                // Separate from CrowdCounterInfo further down; each counter has its own key.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.PeopleCounterInfo"); }
            }            
            // localized
            public static string FaceRecognitionVisitorStatisticsInfo
            {
                // Longer name built on FaceRecognition, but a fully separate key.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.FaceRecognitionVisitorStatisticsInfo"); }
            }            
            // localized
            public static string AbandonedObjectInfo
            {
                // Plain per-module lookup.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.AbandonedObjectInfo"); }
            }            
            // localized
            public static string InteractiveSearchInfo
            {
                // Same <Module>Info shape as the entries above.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.InteractiveSearchInfo"); }
            }            
            // localized
            public static string HardHatDetectorInfo
            {
                // Independent key with no formatting applied.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.HardHatDetectorInfo"); }
            }            
            // localized
            public static string FaceDetectionInfo
            {
                // Distinct from FaceRecognitionInfo despite the similar name.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.FaceDetectionInfo"); }
            }            
            // localized
            public static string CrowdCounterInfo
            {
                // Its own key, unrelated to PeopleCounterInfo above.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.CrowdCounterInfo"); }
            }            
            // localized
            public static string SmokeFireDetectorInfo
            {
                // Plain lookup for this module's entry.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.SmokeFireDetectorInfo"); }
            }            
            // localized
            public static string FishEyeInfo
            {
                // Same pattern, read anew on each access.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.FishEyeInfo"); }
            }            
            // localized
            public static string TrialLicenseInfo
            {
                // Despite the shared name, this is a single string under
                // Configurator.VideoAnalytics.TrialLicenseInfo, not the nested
                // TrialLicensing.TrialLicenseInfo class, so the two never resolve to each other.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.TrialLicenseInfo"); }
            }            
            // localized
            public static string LoudSoundInfo
            {
                // Independent key like the module entries above.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.LoudSoundInfo"); }
            }            
            // localized
            public static string EmailInfo
            {
                // EmailInfo and PhoneNumberInfo close the class as two separate keys, one per
                // contact channel.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.EmailInfo"); }
            }            
            // localized
            public static string PhoneNumberInfo
            {
                // Last key in the class; like every getter here it returns the translator's result
                // as is.
                get { return LocalizationManager.Instance.Translate("Configurator.VideoAnalytics.PhoneNumberInfo"); }
            }
        }
    }
}
