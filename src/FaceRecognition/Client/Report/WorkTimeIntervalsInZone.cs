/*
 * Holds the visit intervals recorded for one work-time zone and exposes their total duration both
 * as a TimeSpan and as a localized text of hours and minutes. Both values are recomputed from the
 * interval list each time they are read.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using FaceRecognition.Settings;
using GUISDK.Helpers;
using Localization.Strings;
using Strings = Localization.Strings;

namespace FaceRecognition.Client.Report
{
    class WorkTimeIntervalsInZone : BaseViewModel, IDisposable
    {
        public WorkTimeIntervalsInZone(WorkTimeZone zone)
        {
            Intervals = new ObservableCollection<WorkTimeIntervalVm>();
            Zone = zone;
        }

        public ObservableCollection<WorkTimeIntervalVm> Intervals {
            get { return NotifyPropertyGet(() => Intervals); }
            private set { NotifyPropertySet(() => Intervals, value); }
        }

        public WorkTimeZone Zone
        {
            get { return NotifyPropertyGet(() => Zone); }
            private set { NotifyPropertySet(() => Zone, value); }
        }

        public TimeSpan IntervalsLength
        {
            get
            {
                // Each interval counts as exit time minus entry time, so an interval whose exit
                // comes before its entry lowers the total. An empty list gives zero.
                var times = Intervals.Select(i => i.ExitingFromZoneLocalDateTime - i.EnteringInZoneLocalDateTime);
                return Sum(times);
            }
        }
        
        /// <summary>
        /// Only total hours and minutes are shown, so days count as hours and seconds are dropped:
        /// 1 day 2 h 5 min 40 s renders as 26 h 5 min.
        /// </summary>
        public string IntervalsLengthString
        {
            get
            {
                var spant = IntervalsLength;
                var totalHours = (int)spant.TotalHours;
                // Below one hour only minutes are shown, so a total of 45 s renders as 0 minutes.
                if (totalHours > 0)
                {
                    return string.Format(Strings.FaceRecognitionPlugin.Reports.HourAndMinute, totalHours, spant.Minutes);
                }
                return string.Format(Strings.FaceRecognitionPlugin.Reports.Minute, spant.Minutes);
            }
        }

        /// <summary>
        /// Adds up the tick counts, so an empty sequence gives TimeSpan.Zero. The long sum throws
        /// OverflowException if it overflows.
        /// </summary>
        public static TimeSpan Sum(System.Collections.Generic.IEnumerable<TimeSpan> timeSpanCollection)
        {
            return new TimeSpan(timeSpanCollection.Sum(t => t.Ticks));
        }

        public void Dispose()
        {
            // The collection is emptied in place rather than replaced, so views bound to Intervals
            // get the change notification.
            Intervals.Clear();
            Zone = null;
        }
    }
}
