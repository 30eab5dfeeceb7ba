/*
 * Fifteen read-only text properties live here, nested as
 * Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage. Each getter passes a fixed key to
 * LocalizationManager.Instance.Translate and returns the result unchanged, storing nothing. Each
 * key is a literal that repeats the nesting path and then the property name. The compiler does not
 * link the path and the literal, so they must be kept in step by hand. These classes hold no
 * fields, so the only state involved is whatever sits behind LocalizationManager.Instance.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class ScheduleWizardFolder
        {
            /// <summary>
            /// Declared static and not partial, so it cannot be instantiated and all of its members
            /// must sit in this one declaration. The enclosing ScheduleWizardFolder is partial and
            /// is also extended by the other ScheduleWizard page classes in this namespace.
            /// </summary>
            public static class ScheduleWizardActionsPage
            {
                /// <summary>
                /// Worked key example: join Configurator, ScheduleWizardFolder and
                /// ScheduleWizardActionsPage with dots, then add ActionsHeader, and you get exactly
                /// the literal passed below.
                /// </summary>
                public static string ActionsHeader
                {
                    get
                    {
                        // Translate is called again on every read and nothing is cached here, so a
                        // caller that reads this inside a loop repeats the lookup each time.
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.ActionsHeader");
                    }
                }

                public static string NewActionForCameraGroup
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.NewActionForCameraGroup");
                    }
                }

                /// <summary>
                /// Action and Actions, just below, differ by one letter and map to two distinct
                /// keys, so each needs its own translation entry.
                /// </summary>
                public static string Action
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.Action");
                    }
                }

                public static string Actions
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.Actions");
                    }
                }

                /// <summary>
                /// The key suffix is identical to the property name, ActionsIsEmpty, as with every
                /// member here; a new entry should follow the same rule.
                /// </summary>
                public static string ActionsIsEmpty
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.ActionsIsEmpty");
                    }
                }

                public static string NewAction
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.NewAction");
                    }
                }

                /// <summary>
                /// AddActionBtn, AddTaskBtn and AddBtn are three separate keys, and none of these
                /// getters falls back to another.
                /// </summary>
                public static string AddActionBtn
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.AddActionBtn");
                    }
                }

                /// <summary>
                /// ScheduleWizardTaskPage also has an AddTaskBtn, but its key carries the
                /// ScheduleWizardTaskPage segment. The two resolve independently, and changing one
                /// text leaves the other as it is.
                /// </summary>
                public static string AddTaskBtn
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.AddTaskBtn");
                    }
                }

                public static string AddBtn
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.AddBtn");
                    }
                }

                public static string ActionAdding
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.ActionAdding");
                    }
                }

                /// <summary>
                /// The Translate result is returned unaltered, with no trimming, formatting or null
                /// check in this getter.
                /// </summary>
                public static string MoveInCamera
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.MoveInCamera");
                    }
                }

                /// <summary>
                /// UserTaskAdding and SystemTaskAdding share the TaskAdding ending but are two
                /// separate keys with separate texts.
                /// </summary>
                public static string UserTaskAdding
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.UserTaskAdding");
                    }
                }

                public static string SystemTaskAdding
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.SystemTaskAdding");
                    }
                }

                /// <summary>
                /// The SubmitActionsInfo key below begins with this key's full text. The two stay
                /// distinct because each getter passes its complete literal.
                /// </summary>
                public static string SubmitActions
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.SubmitActions");
                    }
                }

                public static string SubmitActionsInfo
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardActionsPage.SubmitActionsInfo");
                    }
                }
            }
        }
    }
}
