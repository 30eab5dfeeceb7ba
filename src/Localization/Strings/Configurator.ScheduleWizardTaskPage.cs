/*
 * Eleven read-only texts for ScheduleWizardTaskPage live here, under
 * Configurator.ScheduleWizardFolder. Each getter hands a literal key to
 * LocalizationManager.Instance.Translate and returns the result directly. Keys follow the same
 * dotted pattern as the other ScheduleWizardFolder classes: the nesting path, then the property
 * name, with ScheduleWizardTaskPage as the third segment. Nothing is stored, so every property
 * read is a fresh call.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class ScheduleWizardFolder
        {
            /// <summary>
            /// The compiler merges the partial ScheduleWizardFolder declarations, but this page
            /// class is a separate, non-partial static class whose members are all here.
            /// </summary>
            public static class ScheduleWizardTaskPage
            {
                public static string ScheduledTasksHeader
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTaskPage.ScheduledTasksHeader");
                    }
                }

                /// <summary>
                /// ScheduledTasksForCameraHeader is its own key; this code does not build it from
                /// ScheduledTasksHeader by appending text.
                /// </summary>
                public static string ScheduledTasksForCameraHeader
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTaskPage.ScheduledTasksForCameraHeader");
                    }
                }

                public static string ClearAllTaskBtn
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTaskPage.ClearAllTaskBtn");
                    }
                }

                /// <summary>
                /// The text is returned without any number inserted. If the translated text
                /// contains a placeholder, filling it in is up to the caller.
                /// </summary>
                public static string CountTasks
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTaskPage.CountTasks");
                    }
                }

                public static string AddNewTasksBtn
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTaskPage.AddNewTasksBtn");
                    }
                }

                /// <summary>
                /// AddTask and AddTaskBtn below are distinct keys. AddTaskBtn also exists in
                /// ScheduleWizardActionsPage under a different key path.
                /// </summary>
                public static string AddTask
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTaskPage.AddTask");
                    }
                }

                /// <summary>
                /// This key differs from the ScheduleWizardActionsPage AddTaskBtn key only in its
                /// third segment, ScheduleWizardTaskPage.
                /// </summary>
                public static string AddTaskBtn
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTaskPage.AddTaskBtn");
                    }
                }

                public static string Tasks
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTaskPage.Tasks");
                    }
                }

                public static string TaskEditing
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTaskPage.TaskEditing");
                    }
                }

                /// <summary>
                /// DeleteTask and DeleteAction both live under ScheduleWizardTaskPage, so both keys
                /// carry that segment even though the name DeleteAction mentions actions.
                /// </summary>
                public static string DeleteTask
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTaskPage.DeleteTask");
                    }
                }

                public static string DeleteAction
                {
                    get
                    {
                        return LocalizationManager.Instance.Translate("Configurator.ScheduleWizardFolder.ScheduleWizardTaskPage.DeleteAction");
                    }
                }
            }
        }
    }
}
