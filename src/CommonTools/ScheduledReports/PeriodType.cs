using System.ComponentModel;

namespace CommonTools.ScheduledReports
{
    /// <summary>
    /// Тип периода
    /// </summary>
    public enum PeriodType
    {
        /// <summary>
        /// Минуты
        /// </summary>
        [Description("Common.Action.Minutes")]
        Minute,
        /// <summary>
        /// Часы
        /// </summary>
        [Description("Common.Action.Hours")]
        Hour,
        /// <summary>
        /// Дни
        /// </summary>
        [Description("Common.Action.Days")]
        Day
    }
}
