using System;

namespace PlateRecognition.Report.Parking.Counting
{
    /// <summary>The step of the parking counting report's chart: one row a step.</summary>
    public enum ChartStep
    {
        Minute,
        Hour,
        Day,
        Week,
        Month
    }

    public static class ChartStepExtensions
    {
        /// <summary>The step's length (a month taken as 30 days).</summary>
        public static TimeSpan ConvertToTimeSpan(this ChartStep step)
        {
            switch (step)
            {
                case ChartStep.Minute: return TimeSpan.FromMinutes(1);
                case ChartStep.Hour: return TimeSpan.FromHours(1);
                case ChartStep.Day: return TimeSpan.FromDays(1);
                case ChartStep.Week: return TimeSpan.FromDays(7);
                default: return TimeSpan.FromDays(30);
            }
        }

        /// <summary>The start of the step holding the time (a week starts on the culture's first day of the week).</summary>
        public static DateTime TruncateDateTime(this ChartStep step, DateTime time)
        {
            switch (step)
            {
                case ChartStep.Minute: return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);
                case ChartStep.Hour: return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, time.Kind);
                case ChartStep.Day: return time.Date;
                case ChartStep.Week:
                    var firstDay = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                    return time.Date.AddDays(-(((int)time.DayOfWeek - (int)firstDay + 7) % 7));
                default: return new DateTime(time.Year, time.Month, 1, 0, 0, 0, time.Kind);
            }
        }
    }
}
