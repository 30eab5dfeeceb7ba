/*
 * Nine read-only texts for ScheduleWizard live here, nested in Configurator.ScheduleWizardFolder.
 * Each getter sends a literal key to LocalizationManager.Instance.Translate, made of
 * Configurator.ScheduleWizardFolder.ScheduleWizard and then the property name, and returns the
 * result, caching nothing. Sibling classes such as ScheduleWizardTriggerPage also begin with
 * ScheduleWizard, but their keys carry their own full class name as the third segment.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class ScheduleWizardFolder
        {
            public static class ScheduleWizard
            {
                public static string TaskActionsStage
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizard.TaskActionsStage");
                    }
                }

                /// <summary>
                /// TaskNameNDescriptionStage is used as it stands, and its key repeats the same
                /// letters exactly.
                /// </summary>
                public static string TaskNameNDescriptionStage
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizard.TaskNameNDescriptionStage");
                    }
                }

                public static string TaskTriggerStage
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizard.TaskTriggerStage");
                    }
                }

                /// <summary>
                /// MonthRepeatInterval1 and MonthRepeatInterval2 are two independent keys. Nothing
                /// here joins them, so any combining with a number happens in the caller.
                /// </summary>
                public static string MonthRepeatInterval1
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizard.MonthRepeatInterval1");
                    }
                }

                public static string MonthRepeatInterval2
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizard.MonthRepeatInterval2");
                    }
                }

                /// <summary>
                /// EveryDayRepeatInterval, RepeatInterval, EveryHour and EveryMinute are each fixed
                /// strings. ScheduleWizardTriggerPage has similar names, such as RunEveryHour,
                /// under different keys.
                /// </summary>
                public static string EveryDayRepeatInterval
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizard.EveryDayRepeatInterval");
                    }
                }

                public static string RepeatInterval
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizard.RepeatInterval");
                    }
                }

                public static string EveryHour
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizard.EveryHour");
                    }
                }

                public static string EveryMinute
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizard.EveryMinute");
                    }
                }
            }
        }
    }
}
