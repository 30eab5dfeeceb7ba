/*
 * Holds the visible time-axis range, the axis interval unit and preformatted summary strings for a
 * visitors chart. The constructor sets every value once through private setters that go through
 * BaseViewModel's property helpers. Nothing in this class changes them later, so a new instance is
 * needed to show different data. The class does no counting or formatting of its own.
 */
using GUISDK.Helpers;
using System;
using System.Windows.Controls.DataVisualization.Charting;

namespace FaceRecognition.Client.Report.VisitorReport
{
    internal class VisitorsChartVm : BaseViewModel
    {
        /// <summary>
        /// The visitor counts arrive already formatted as strings, so callers choose the number
        /// format and wording.
        /// </summary>
        public VisitorsChartVm(
            DateTime minTimeLocal,
            DateTime maxTimeLocal,
            DateTimeIntervalType intervalType,
            string totalCount,
            string uniqueCount,
            string genderAndAgeString,
            string excludingGroupsString)
        {
            MinTimeLocal = minTimeLocal;
            MaxTimeLocal = maxTimeLocal;
            // DateTimeIntervalType comes from the WPF toolkit charting library and names the unit,
            // such as hours or days, for spacing date-time axis intervals.
            IntervalType = intervalType;
            TotalVisitorsCountString = totalCount;
            UniqueVisitorsCountString = uniqueCount;
            GenderAndAgeString = genderAndAgeString;
            ExcludingGroupsString = excludingGroupsString;
        }

        /// <summary>
        /// No time-zone conversion happens here; the value is exposed exactly as passed in.
        /// </summary>
        public DateTime MinTimeLocal
        {
            get => NotifyPropertyGet(() => MinTimeLocal);
            private set => NotifyPropertySet(() => MinTimeLocal, value);
        }

        public DateTime MaxTimeLocal
        {
            get => NotifyPropertyGet(() => MaxTimeLocal);
            private set => NotifyPropertySet(() => MaxTimeLocal, value);
        }

        public DateTimeIntervalType IntervalType
        {
            get => NotifyPropertyGet(() => IntervalType);
            private set => NotifyPropertySet(() => IntervalType, value);
        }

        public string TotalVisitorsCountString
        {
            get => NotifyPropertyGet(() => TotalVisitorsCountString);
            private set => NotifyPropertySet(() => TotalVisitorsCountString, value);
        }

        public string UniqueVisitorsCountString
        {
            get => NotifyPropertyGet(() => UniqueVisitorsCountString);
            private set => NotifyPropertySet(() => UniqueVisitorsCountString, value);
        }
        
        public string GenderAndAgeString
        {
            get => NotifyPropertyGet(() => GenderAndAgeString);
            private set => NotifyPropertySet(() => GenderAndAgeString, value);
        }

        /// <summary>
        /// Shown as text only; this class does not filter anything by group.
        /// </summary>
        public string ExcludingGroupsString
        {
            get => NotifyPropertyGet(() => ExcludingGroupsString);
            private set => NotifyPropertySet(() => ExcludingGroupsString, value);
        }
    }
}
