/*
 * Holds a user's scheduled report choices as plain properties: channel ids, zone ids, time
 * intervals, period and report type. Equality depends only on the period. Two settings of this
 * class with equal periods compare equal even when their lists differ. Any other
 * IScheduledReportSettings type, or null, compares unequal.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Gardalor.Action_;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.Common;

namespace ActivityMonitoring.Common.Report
{
    /// <summary>
    /// Настройки пользователя для формирования отчета
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ActivityMonitoringScheduledReportSettings : IEquatable<IScheduledReportSettings>, IScheduledReportSettings, IActivityMonitoringScheduledReportSettings
    {
        private ReportPeriod _reportPeriod;
        private ScheduledReportType _scheduledReportType;

        //Настройки, выбранные пользователем
        private List<Guid> _channelIds;
        private List<Guid> _zoneIds;
        private List<TimeInterval> _intervals;

        public ActivityMonitoringScheduledReportSettings()
        {
        }

        /// <summary>
        /// All three lists stay null until they are set, because the constructor creates none, so
        /// readers must check for null.
        /// </summary>
        [CanBeNull]
        public List<TimeInterval> Intervals
        {
            get { return _intervals; }
            set { _intervals = value; }
        }

        [CanBeNull]
        public List<Guid> ChannelIds
        {
            get { return _channelIds; }
            set { _channelIds = value; }
        }

        [CanBeNull]
        public List<Guid> ZoneIds
        {
            get { return _zoneIds; }
            set { _zoneIds = value; }
        }

        public ReportPeriod Period
        {
            get { return _reportPeriod; }
            set { _reportPeriod = value; }
        }

        public ScheduledReportType ScheduledReportType
        {
            get { return _scheduledReportType; }
            set { _scheduledReportType = value; }
        }

        public bool Equals(IScheduledReportSettings other)
        {
            // Null, or settings of any other type, fails this cast and makes the result false.
            var o = other as ActivityMonitoringScheduledReportSettings;
            if (o == null)
                return false;

            if (ReferenceEquals(this, o))
                return true;

            // Пусть не равенство периодов определяет неравенство объектов, так как некоторые параметры в ReportPeriod не сохраняются
            var periodEq = Equals(Period, other.Period);
            // The static object.Equals call handles a null period on either side and otherwise
            // defers to ReportPeriod's own Equals.
            return periodEq;
        }

        public bool IsValid()
        {
            // Returns true regardless of which lists are set or what they contain.
            return true;
        }
    }
}
