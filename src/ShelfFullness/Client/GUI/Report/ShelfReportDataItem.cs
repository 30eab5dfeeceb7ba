/*
 * An immutable data point for the shelf report. It holds a value, a UTC event time and four text
 * fields, and a flag that marks points with no data. The full constructor takes everything
 * explicitly, with the flag false by default. The two-argument constructor builds a no-data point.
 */
using System;

namespace ShelfFullness.Client.GUI.Report
{
    class ShelfReportDataItem
    {
        private readonly float _value;
        private readonly DateTime _eventTimeUtc;
        private readonly string _shelfEmptyTimeTotal;
        private readonly string _reportStepInterval;
        private readonly string _emptyShelfIntervals;
        private readonly string _intervalsDuration;
        private readonly bool _isNoData;

        /// <summary>
        /// The text fields are stored exactly as passed in; nothing here formats or checks them.
        /// </summary>
        public ShelfReportDataItem(float value, DateTime eventTimeUtc, string shelfEmptyTimeTotal, string reportStepInterval, string emptyShelfIntervals, string intervalsDuration, bool isNoData = false)
        {
            _value = value;
            _eventTimeUtc = eventTimeUtc;
            _shelfEmptyTimeTotal = shelfEmptyTimeTotal;
            _reportStepInterval = reportStepInterval;
            _emptyShelfIntervals = emptyShelfIntervals;
            _intervalsDuration = intervalsDuration;
            _isNoData = isNoData;
        }

        /// <summary>
        /// The value and time are still kept, but every text field is empty and IsNoData is true,
        /// so readers should check the flag before using the value.
        /// </summary>
        public ShelfReportDataItem(float value, DateTime eventTimeUtc)
            : this(value, eventTimeUtc, string.Empty, string.Empty, string.Empty, string.Empty, true)
        {
        }

        public float Value
        {
            get { return _value; }
        }

        public DateTime EventTimeUtc
        {
            get { return _eventTimeUtc; }
        }

        public string ShelfEmptyTimeTotal
        {
            get { return _shelfEmptyTimeTotal; }
        }

        public string ReportStepInterval
        {
            get { return _reportStepInterval; }
        }

        public string EmptyShelfIntervals
        {
            get { return _emptyShelfIntervals; }
        }

        public string IntervalsDuration
        {
            get { return _intervalsDuration; }
        }

        public bool IsNoData
        {
            get { return _isNoData; }
        }     
    }
}
