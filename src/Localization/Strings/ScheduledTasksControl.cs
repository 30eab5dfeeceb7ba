/*
 * Returns the translation for the key Configurator.ScheduledTasksControl.AddTaskHint from
 * LocalizationManager.Instance.Translate, fetched again on each read.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class ScheduledTasksControl
        {
            public static string AddTaskHint
            {
                get
                {
                    return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.AddTaskHint");
                }
            }
        }
    }
}
