/*
 * Twenty-one read-only texts live here, under
 * Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage. There are thirteen month-named
 * entries including LastMonth, the Run and time-unit entries, and SecondIntervalWarning. Each
 * getter passes a literal key to LocalizationManager.Instance.Translate and returns the result
 * unchanged, without caching. No getter takes an argument or chooses between texts, so all
 * selection by month, unit or count is left to the caller.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class ScheduleWizardFolder
        {
            /// <summary>
            /// The month members are declared in alphabetical order of their names, April first and
            /// September last, so declaration order is not calendar order. Code that lists months
            /// must order them itself.
            /// </summary>
            public static class ScheduleWizardTriggerPage
            {
                public static string April
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.April");
                    }
                }

                public static string August
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.August");
                    }
                }

                public static string December
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.December");
                    }
                }

                public static string February
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.February");
                    }
                }

                public static string January
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.January");
                    }
                }

                /// <summary>
                /// Jule is both the name and the key suffix as written; any other spelling would be
                /// a different key.
                /// </summary>
                public static string Jule
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.Jule");
                    }
                }

                public static string June
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.June");
                    }
                }

                /// <summary>
                /// LastMonth sits in alphabetical position between June and March. It is its own
                /// key and is not computed from a date here.
                /// </summary>
                public static string LastMonth
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.LastMonth");
                    }
                }

                public static string March
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.March");
                    }
                }

                public static string May
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.May");
                    }
                }

                public static string November
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.November");
                    }
                }

                public static string October
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.October");
                    }
                }

                public static string September
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.September");
                    }
                }

                /// <summary>
                /// This DayRepeatInterval key differs from ScheduleWizard.EveryDayRepeatInterval in
                /// both its class segment and its name.
                /// </summary>
                public static string DayRepeatInterval
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.DayRepeatInterval");
                    }
                }

                /// <summary>
                /// RunEveryHour, RunEveryMinute and RunEverySecond pair by name with Hours, Minutes
                /// and Seconds below, but each is a separate lookup. This code does not pick a unit
                /// text from a number.
                /// </summary>
                public static string RunEveryHour
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.RunEveryHour");
                    }
                }

                public static string RunEveryMinute
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.RunEveryMinute");
                    }
                }

                public static string RunEverySecond
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.RunEverySecond");
                    }
                }

                /// <summary>
                /// Hours, Minutes and Seconds are returned as plain strings, with no count or
                /// plural form chosen here.
                /// </summary>
                public static string Hours
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.Hours");
                    }
                }

                public static string Minutes
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.Minutes");
                    }
                }

                public static string Seconds
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.Seconds");
                    }
                }

                /// <summary>
                /// SecondIntervalWarning is only text; this getter checks no interval value, and
                /// the caller decides when to show it.
                /// </summary>
                public static string SecondIntervalWarning
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTriggerPage.SecondIntervalWarning");
                    }
                }
            }
        }
    }
}
