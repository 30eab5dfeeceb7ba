/*
 * Supplies the localized strings used under the ScheduledTasksControl name as static, get-only
 * string properties. Each getter passes one fixed key to LocalizationManager.Instance.Translate
 * and returns the result unchanged. Each key is built as Configurator.ScheduledTasksControl
 * followed by the property's own name, so the nested class path in code mirrors the key. Nothing
 * is stored between reads, so every access makes a new Translate call and callers get whatever it
 * returns at that moment. Because both this class and Configurator are declared partial, the
 * language allows their members to be spread over several declarations that share the same names.
 */
namespace Localization.Strings
{
    public static partial class Configurator
    {
        public static partial class ScheduledTasksControl
        {
            /// <summary>
            /// There is no backing field, so nothing is cached here. Every read looks up
            /// LocalizationManager.Instance again and calls Translate with
            /// Configurator.ScheduledTasksControl.DeleteTaskHint.
            /// </summary>
            public static string DeleteTaskHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.DeleteTaskHint"); }
            }
            /// <summary>
            /// The key is a separate string literal from the property name. Renaming EditTaskHint
            /// leaves the looked-up key as it is, while editing the literal makes the getter ask
            /// for a different entry.
            /// </summary>
            public static string EditTaskHint
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.EditTaskHint"); }
            }
            public static string ScheduledTasks
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.ScheduledTasks"); }
            }
            public static string AddTask
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.AddTask"); }
            }
            /// <summary>
            /// DeleteTask and DeleteTaskHint use two unrelated keys. The getter falls back from
            /// neither to the other and returns only what Translate gives for its own key.
            /// </summary>
            public static string DeleteTask
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.DeleteTask"); }
            }
            public static string EditTask
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.EditTask"); }
            }
            public static string Description
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.Description"); }
            }
            public static string Schedule
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.Schedule"); }
            }
            public static string Actions
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.Actions"); }
            }
            /// <summary>
            /// The getter does no formatting of its own. Whatever text Translate returns for
            /// TaskListIsEmpty reaches the caller exactly as returned.
            /// </summary>
            public static string TaskListIsEmpty
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.TaskListIsEmpty"); }
            }
            public static string IntervalDescription
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.IntervalDescription"); }
            }
            public static string EveryDayInCertainTime
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.EveryDayInCertainTime"); }
            }
            /// <summary>
            /// The digit is part of both the property name and the key. The lookup is
            /// Configurator.ScheduledTasksControl.EveryDayDescription2, and no key without the 2 is
            /// consulted here.
            /// </summary>
            public static string EveryDayDescription2
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.EveryDayDescription2"); }
            }
            public static string EveryMonthInLastDay
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.EveryMonthInLastDay"); }
            }
            public static string CertainMonthsInLastDay
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.CertainMonthsInLastDay"); }
            }
            public static string EveryDayByMonths
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.EveryDayByMonths"); }
            }
            /// <summary>
            /// The literal keeps the lowercase b of the property name, EveryMonthsbyDays. Keeping
            /// the two spelled identically preserves the name-equals-key pattern every other
            /// property in this class follows.
            /// </summary>
            public static string EveryMonthsbyDays
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.EveryMonthsbyDays"); }
            }
            public static string CertainMonthsAndDays
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.CertainMonthsAndDays"); }
            }
            public static string Months
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.Months"); }
            }
            public static string Days
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.Days"); }
            }
            public static string EveryDayIntervalWeek
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.EveryDayIntervalWeek"); }
            }
            public static string CertainDaysOfWeek
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.CertainDaysOfWeek"); }
            }
            public static string IntervalWeekAndDays
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.IntervalWeekAndDays"); }
            }
            /// <summary>
            /// Will and Was read two separate keys. This class does not choose between them, so the
            /// caller decides which one to read.
            /// </summary>
            public static string Will
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.Will"); }
            }
            public static string Was
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.Was"); }
            }
            public static string OnceOnlyDescription
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.OnceOnlyDescription"); }
            }
            /// <summary>
            /// The nine properties from SecondsVin through HoursRod pair the words Seconds, Minutes
            /// and Hours with the suffixes Vin, Im and Rod. Each pair reads its own key, for
            /// example Configurator.ScheduledTasksControl.MinutesIm. Nothing here selects among
            /// them, so the caller must read the exact variant it needs.
            /// </summary>
            public static string SecondsVin
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.SecondsVin"); }
            }
            public static string MinutesVin
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.MinutesVin"); }
            }
            public static string HoursVin
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.HoursVin"); }
            }
            public static string SecondsIm
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.SecondsIm"); }
            }
            public static string MinutesIm
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.MinutesIm"); }
            }
            public static string HoursIm
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.HoursIm"); }
            }
            public static string SecondsRod
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.SecondsRod"); }
            }
            public static string MinutesRod
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.MinutesRod"); }
            }
            public static string HoursRod
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.HoursRod"); }
            }
            /// <summary>
            /// Like the rest, this getter returns the Translate result for its own key and
            /// substitutes no value of its own when that result is empty.
            /// </summary>
            public static string NoDescription
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.NoDescription"); }
            }
            public static string TaskReplacement
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.TaskReplacement"); }
            }
            public static string MessageWhenReplacingTasks
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.MessageWhenReplacingTasks"); }
            }
            /// <summary>
            /// Cameras and the Camera property below are two distinct keys. The getters do nothing
            /// to relate singular and plural, so the caller picks one.
            /// </summary>
            public static string Cameras
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.Cameras"); }
            }
            public static string Camera
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.Camera"); }
            }
            public static string ScheduledTasksForGroupOfCameras
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.ScheduledTasksForGroupOfCameras"); }
            }
            public static string EveryWeekAndDays
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.EveryWeekAndDays"); }
            }
            /// <summary>
            /// HoursInReport, DaysInReport and MonthsInReport are followed further down by
            /// WeeksInReport, declared after SelectFolderPath. Declaration order has no effect on
            /// lookup because each key is a literal.
            /// </summary>
            public static string HoursInReport
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.HoursInReport"); }
            }
            public static string DaysInReport
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.DaysInReport"); }
            }
            public static string MonthsInReport
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.MonthsInReport"); }
            }
            public static string SelectFolderPath
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.SelectFolderPath"); }
            }
            public static string WeeksInReport
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.WeeksInReport"); }
            }
            public static string InFolder
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.InFolder"); }
            }
            public static string ToEmail
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.ToEmail"); }
            }
            /// <summary>
            /// Like every property in this class, it is get-only. Its text can change only through
            /// what Translate returns, never by assignment from callers.
            /// </summary>
            public static string StaffActivity
            {
                get { return LocalizationManager.Instance.Translate("Configurator.ScheduledTasksControl.StaffActivity"); }
            }
        }
    }
}
