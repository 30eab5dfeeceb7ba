/*
 * Fifty-four read-only texts for ScenarioControl live here, nested directly under Configurator.
 * Each getter passes a literal key to LocalizationManager.Instance.Translate and returns the
 * result without caching, trimming or fallback. Related names, such as the comparison operators,
 * the SecCannel and SecObject pairs and the Text and Title help notes, are all separate keys. No
 * text here is built from another at run time. Spellings in names, such as Comparsion,
 * ScenarionName and Configurated, are repeated exactly in the keys.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        /// <summary>
        /// Every key here has the form Configurator.ScenarioControl followed by the property name.
        /// For ComparisonEqual, that gives Configurator.ScenarioControl.ComparisonEqual.
        /// </summary>
        public static class ScenarioControl
        {
            public static string ActionSettings
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ActionSettings");
                }
            }

            public static string AddConditionHint
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.AddConditionHint");
                }
            }

            /// <summary>
            /// Comparison is its own key. The operator keys below are separate literals, six
            /// starting with Comparison and one with Comparsion, and none is built from this one.
            /// </summary>
            public static string Comparison
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.Comparison");
                }
            }

            /// <summary>
            /// The space after some property names is only whitespace; it is not part of the name
            /// or of the key literal.
            /// </summary>
            public static string ComparisonBigger 
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ComparisonBigger");
                }
            }

            public static string ComparisonEqual
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ComparisonEqual");
                }
            }

            public static string ComparisonLike
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ComparisonLike");
                }
            }

            public static string ComparisonNotEqual 
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ComparisonNotEqual");
                }
            }

            public static string ComparisonSmaller 
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ComparisonSmaller");
                }
            }

            public static string ComparisonSmallerOrEqual
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ComparisonSmallerOrEqual");
                }
            }

            /// <summary>
            /// This name and its key both begin with Comparsion rather than Comparison, so a search
            /// for the Comparison prefix will not find it.
            /// </summary>
            public static string ComparsionBiggerOrEqual
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ComparsionBiggerOrEqual");
                }
            }

            public static string Conditions
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.Conditions");
                }
            }

            /// <summary>
            /// DeleteActionHint and DeleteConditionHint, like AddConditionHint, are distinct keys;
            /// no shared Hint lookup exists.
            /// </summary>
            public static string DeleteActionHint
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.DeleteActionHint");
                }
            }

            public static string DeleteConditionHint 
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.DeleteConditionHint");
                }
            }

            public static string EventAttribute
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.EventAttribute");
                }
            }

            /// <summary>
            /// InAllChannels, InCurrentChannel and InCustomChannels are three fixed keys; the
            /// caller chooses which one to read.
            /// </summary>
            public static string InAllChannels
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.InAllChannels");
                }
            }

            public static string InCurrentChannel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.InCurrentChannel");
                }
            }

            public static string InCustomChannels 
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.InCustomChannels");
                }
            }

            /// <summary>
            /// MoveDown and MoveUp return text only; these getters do not reorder anything.
            /// </summary>
            public static string MoveDown
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.MoveDown");
                }
            }

            public static string MoveUp 
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.MoveUp");
                }
            }

            /// <summary>
            /// NoValue and YesValue are separate keys, with Value as a third. This code does not
            /// derive any of them from a boolean.
            /// </summary>
            public static string NoValue
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.NoValue");
                }
            }

            public static string RunInChannels
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.RunInChannels");
                }
            }

            public static string SpecialSettings 
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.SpecialSettings");
                }
            }

            public static string Value
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.Value");
                }
            }

            public static string YesValue
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.YesValue");
                }
            }

            /// <summary>
            /// RunInterval and RunIntervalSeconds are both plain strings; no seconds count is
            /// formatted into either here.
            /// </summary>
            public static string RunInterval
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.RunInterval");
                }
            }

            public static string RunIntervalSeconds
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.RunIntervalSeconds");
                }
            }

            /// <summary>
            /// RunLimits, LimitRunByTime, AdjustSchedule and RunLimitationBySchedule are
            /// independent lookups, each calling Translate with its own literal.
            /// </summary>
            public static string RunLimits 
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.RunLimits");
                }
            }

            public static string LimitRunByTime
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.LimitRunByTime");
                }
            }

            public static string AdjustSchedule
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.AdjustSchedule");
                }
            }

            public static string RunLimitationBySchedule
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.RunLimitationBySchedule");
                }
            }

            /// <summary>
            /// ErrorWhenAddConditionForChannel and ErrorWhenAddConditionForSecObject differ only in
            /// their last word, and Sec is used as it stands.
            /// </summary>
            public static string ErrorWhenAddConditionForChannel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ErrorWhenAddConditionForChannel");
                }
            }

            public static string ErrorWhenAddConditionForSecObject
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ErrorWhenAddConditionForSecObject");
                }
            }

            /// <summary>
            /// The Text and Title variants of OnlyChannelsAttachedToThisServerHelpNote are separate
            /// keys, so a caller that shows both must read two properties.
            /// </summary>
            public static string OnlyChannelsAttachedToThisServerHelpNoteText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.OnlyChannelsAttachedToThisServerHelpNoteText");
                }
            }

            public static string OnlyChannelsAttachedToThisServerHelpNoteTitle
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.OnlyChannelsAttachedToThisServerHelpNoteTitle");
                }
            }

            public static string EnableStartEndMotionText
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.EnableStartEndMotionText");
                }
            }

            /// <summary>
            /// ScenarionName keeps that spelling in both the name and the key. Translate receives
            /// the literal, so renaming only the property leaves the lookup as it is.
            /// </summary>
            public static string ScenarionName
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ScenarionName");
                }
            }

            public static string AddScenario 
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.AddScenario");
                }
            }

            public static string AddAction
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.AddAction");
                }
            }

            public static string ServersOperations
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ServersOperations");
                }
            }

            /// <summary>
            /// The result is returned as it comes from Translate; this getter adds no fallback of
            /// its own.
            /// </summary>
            public static string TaskByEventsForGroupOfCameras
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.TaskByEventsForGroupOfCameras");
                }
            }

            public static string EventTasksTabHeader
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.EventTasksTabHeader");
                }
            }

            /// <summary>
            /// The next six keys come in pairs ending in SecCannel and SecObject. For example,
            /// AnalystIsNotEnabledForSecCannel and AnalystIsNotEnabledForSecObject are separate
            /// entries, both spelled as written.
            /// </summary>
            public static string AnalystIsNotEnabledForSecCannel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.AnalystIsNotEnabledForSecCannel");
                }
            }

            /// <summary>
            /// Configurated is spelled this way in both the name and the key, and the same holds
            /// for NeedToConfigurateAnalyst below.
            /// </summary>
            public static string AnalystIsNotConfiguratedForSecCannel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.AnalystIsNotConfiguratedForSecCannel");
                }
            }

            public static string MotionDetectorIsNotEnabledForSecCannel
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.MotionDetectorIsNotEnabledForSecCannel");
                }
            }

            public static string AnalystIsNotEnabledForSecObject
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.AnalystIsNotEnabledForSecObject");
                }
            }

            public static string AnalystIsNotConfiguratedForSecObject
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.AnalystIsNotConfiguratedForSecObject");
                }
            }

            public static string MotionDetectorIsNotEnabledForSecObject
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.MotionDetectorIsNotEnabledForSecObject");
                }
            }

            /// <summary>
            /// NeedToEnableAnalyst, NeedToConfigurateAnalyst and NeedToEnableMotionDetector are
            /// separate keys. No getter here joins one of them with the IsNot texts above.
            /// </summary>
            public static string NeedToEnableAnalyst
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.NeedToEnableAnalyst");
                }
            }

            public static string NeedToConfigurateAnalyst
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.NeedToConfigurateAnalyst");
                }
            }

            public static string NeedToEnableMotionDetector
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.NeedToEnableMotionDetector");
                }
            }

            public static string ActionForCameras
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.ActionForCameras");
                }
            }

            /// <summary>
            /// UserScenarios and UserScenario are one letter apart and resolve to two keys.
            /// </summary>
            public static string UserScenarios
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.UserScenarios");
                }
            }

            public static string UserScenario
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.UserScenario");
                }
            }

            /// <summary>
            /// The key repeats this long name in full after Configurator.ScenarioControl, so any
            /// change to it must be made in both places.
            /// </summary>
            public static string FaceRecognitionMustBeEnabledForTemperatureDetection
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScenarioControl.FaceRecognitionMustBeEnabledForTemperatureDetection");
                }
            }
        }
    }
}
