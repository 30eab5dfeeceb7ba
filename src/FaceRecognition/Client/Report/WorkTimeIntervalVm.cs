/*
 * Holds one stay in a zone as entry and exit local times and formats it for display. The two-time
 * constructor gives a Standard interval; the exit-only constructor gives OnlyEnd with entry equal
 * to exit, so its length is zero. Interval and IntervalLength are computed from these values,
 * which are set only in the constructors.
 */
namespace FaceRecognition.Client.Report
{
    using System;

    using FaceRecognition.Common;
    using FaceRecognition.Events;

    using GUISDK.Helpers;

    /// <summary>
    /// Интервал рабочего времени.
    /// </summary>
    internal class WorkTimeIntervalVm : BaseViewModel
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public WorkTimeIntervalVm(DateTime enteringInZoneLocalDateTime, DateTime exitingFromZoneLocalDateTime)
        {
            this.EnteringInZoneLocalDateTime = enteringInZoneLocalDateTime;
            this.ExitingFromZoneLocalDateTime = exitingFromZoneLocalDateTime;

            this.IntervalType = IntervalType.Standard;
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public WorkTimeIntervalVm(DateTime exitingFromZoneLocalDateTime)
        {
            // Entry is set to the exit time, so IntervalLength reads 0 minutes for this kind.
            this.EnteringInZoneLocalDateTime = exitingFromZoneLocalDateTime;
            this.ExitingFromZoneLocalDateTime = exitingFromZoneLocalDateTime;

            this.IntervalType = IntervalType.OnlyEnd;
        }

        /// <summary>
        /// Дата и время входа в зону.
        /// </summary>
        public DateTime EnteringInZoneLocalDateTime { get => this.NotifyPropertyGet(() => this.EnteringInZoneLocalDateTime); private set => this.NotifyPropertySet(() => this.EnteringInZoneLocalDateTime, value); }

        /// <summary>
        /// Дата и время окончания интервала.
        /// </summary>
        public DateTime ExitingFromZoneLocalDateTime { get => this.NotifyPropertyGet(() => this.ExitingFromZoneLocalDateTime); private set => this.NotifyPropertySet(() => this.ExitingFromZoneLocalDateTime, value); }

        /// <summary>
        /// Тип интервала.
        /// </summary>
        public IntervalType IntervalType { get => this.NotifyPropertyGet(() => this.IntervalType); private set => this.NotifyPropertySet(() => this.IntervalType, value); }

        /// <summary>
        /// Интервал.
        /// </summary>
        public string Interval
        {
            get
            {
                // Example: Standard 09:05 to 17:40 reads 09:05 — 17:40; OnlyEnd shows the
                // localized exit label followed by the exit time only.
                return this.IntervalType == IntervalType.Standard
                    ? $"{this.EnteringInZoneLocalDateTime:HH:mm} — {this.ExitingFromZoneLocalDateTime:HH:mm}"
                    : $"{Localization.Strings.Plugins.WorkTimeTracking.ExitTime} {this.ExitingFromZoneLocalDateTime:HH:mm}";
            }
        }

        /// <summary>
        /// Длительность интервала.
        /// </summary>
        public string IntervalLength
        {
            get
            {
                // Only total hours and minutes are shown: seconds are dropped, and whole days
                // count as hours.
                System.TimeSpan span = this.ExitingFromZoneLocalDateTime - this.EnteringInZoneLocalDateTime;
                // Example: 09:05 to 17:40 is 8:35, so totalHours is 8 and the hour-and-minute
                // format gets 8 and 35; a 0:40 span gives totalHours 0 and the minute-only format
                // with 40.
                var totalHours = (int)span.TotalHours;

                // A negative span also takes the minute-only format: for -1:30 the cast truncates
                // to -1 and the minutes are -30.
                return totalHours > 0
                    ? string.Format(Localization.Strings.FaceRecognitionPlugin.Reports.HourAndMinute, totalHours, span.Minutes)
                    : string.Format(Localization.Strings.FaceRecognitionPlugin.Reports.Minute, span.Minutes);
            }
        }
    }
}
