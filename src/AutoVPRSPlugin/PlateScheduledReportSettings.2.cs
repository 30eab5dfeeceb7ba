/*
 * Holds the filters and schedule of a plate scheduled report: car groups, plate directions, a
 * report period, a report type, time intervals and channel ids. GetDefaultSettings yields empty
 * lists, and the parameterless constructor copies that default's fields. The copy constructor
 * duplicates each list. After deserialization, OnDeserialized fills in intervals and channel ids
 * that the data lacks. Equality has two paths: the IScheduledReportSettings overload compares
 * groups, directions and period. The object overload and the == and != operators go through the
 * protected overload, which also compares the report type.
 */
using Gardalor.Action_;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.Common;
using AutoVPRSPlugin.Core.Events;
using PlateRecognition.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace AutoVPRSPlugin
{
    [Serializable]
    [GardalorSerializable]
    public class PlateScheduledReportSettings : IEquatable<IScheduledReportSettings>, IScheduledReportSettings
    {
        /// <summary>
        /// Both lists are readonly references set only by constructors, and callers change their
        /// contents through the getters.
        /// </summary>
        private readonly List<Directions> _directionForPlateNumbers;
        private readonly List<CarGroup> _groups;
        private ReportPeriod _period;
        private ScheduledReportType _scheduledReportType;

        [OptionalField]
        private List<TimeInterval> _intervals;

        [OptionalField]
        private List<Guid> _channelIds;

        public PlateScheduledReportSettings(List<CarGroup> groups, List<Directions> directionForPlateNumbers)
        {
            _groups = groups;
            _directionForPlateNumbers = directionForPlateNumbers;
        }

        /// <summary>
        /// Period stays null because GetDefaultSettings never sets it. Intervals and ChannelIds
        /// stay null until they are assigned or filled in by OnDeserialized.
        /// </summary>
        public PlateScheduledReportSettings()
        {
            var defaultSettings = GetDefaultSettings();
            _period = defaultSettings.Period;
            _groups = defaultSettings.Groups;
            _scheduledReportType = defaultSettings.ScheduledReportType;
            _directionForPlateNumbers = defaultSettings.DirectionForPlateNumbers;
        }

        /// <summary>
        /// Copies every list, so edits to the copy do not reach the source. Period is rebuilt from
        /// its end time and length.
        /// </summary>
        public PlateScheduledReportSettings(PlateScheduledReportSettings settings)
        {
            _directionForPlateNumbers = new List<Directions>(settings.DirectionForPlateNumbers);
            _groups = new List<CarGroup>(settings.Groups);
            Period = new ReportPeriod(settings.Period.EndTimeUtc, settings.Period.PeriodLength);
            _scheduledReportType = settings.ScheduledReportType;
            _intervals = new List<TimeInterval>(settings.Intervals);
            _channelIds = new List<Guid>(settings.ChannelIds);
        }

        [OnDeserialized()]
        private void OnDeserialized(StreamingContext context)
        {
            // A missing or empty list becomes one interval spanning one day, starting at
            // DateTime.MinValue.
            if (Intervals == null || !Intervals.Any())
            {
                Intervals = new List<TimeInterval>() { new TimeInterval(DateTime.MinValue, DateTime.MinValue.AddDays(1)) };
            }
            if (ChannelIds == null)
            {
                ChannelIds = new List<Guid>();
            }
        }

        public List<Directions> DirectionForPlateNumbers
        {
            get
            {
                return _directionForPlateNumbers;
            }
        }

        public List<CarGroup> Groups
        {
            get
            {
                return _groups;
            }
        }

        public ReportPeriod Period
        {
            get
            {
                return _period;
            }

            set
            {
                _period = value;
            }
        }

        public ScheduledReportType ScheduledReportType
        {
            get
            {
                return _scheduledReportType;
            }

            set
            {
                _scheduledReportType = value;
            }
        }

        public List<TimeInterval> Intervals
        {
            get
            {
                return _intervals;
            }

            set
            {
                _intervals = value;
            }
        }

        public List<Guid> ChannelIds
        {
            get
            {
                return _channelIds;
            }

            set
            {
                _channelIds = value;
            }
        }

        public static PlateScheduledReportSettings GetDefaultSettings()
        {
            return new PlateScheduledReportSettings(new List<CarGroup>(), new List<Directions>());
        }

        public static bool operator ==(PlateScheduledReportSettings left, PlateScheduledReportSettings right)
        {
            // Static object.Equals returns true for two nulls and false for one null. Otherwise it
            // calls the overridden Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(PlateScheduledReportSettings left, PlateScheduledReportSettings right)
        {
            return !Equals(left, right);
        }

        public bool Equals(IScheduledReportSettings other)
        {
            if (other == null)
            {
                return false;
            }
            // Any other implementation of the interface counts as unequal, even with matching
            // values.
            if (!(other is PlateScheduledReportSettings settings))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Period is compared with static object.Equals, so two null periods are equal.
            return Groups.SequenceEqual(settings.Groups) &&
                   DirectionForPlateNumbers.SequenceEqual(settings.DirectionForPlateNumbers) &&
                   Equals(Period, other.Period);
        }

        public bool IsValid()
        {
            // Every instance is reported valid, and no field is checked.
            return true;
        }

        /// <summary>
        /// This path requires the exact runtime type. It then compares the lists by content, and it
        /// includes the report type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((PlateScheduledReportSettings)obj);
        }

        /// <summary>
        /// Hashes the list sizes, so settings with equal list contents hash alike. unchecked lets the
        /// multiply by 397 wrap on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                // A null list hashes as 0, the same as an empty one.
                var hashCode = _directionForPlateNumbers?.Count ?? 0;
                hashCode = (hashCode * 397) ^ (_groups?.Count ?? 0);
                hashCode = (hashCode * 397) ^ (_period?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (int)_scheduledReportType;
                return hashCode;
            }
        }

        protected bool Equals(PlateScheduledReportSettings other)
        {
            return ListEquals(_directionForPlateNumbers, other._directionForPlateNumbers) && ListEquals(_groups, other._groups) && Equals(_period, other._period) && _scheduledReportType == other._scheduledReportType;
        }

        /// <summary>
        /// The same reference, including both sides null, is equal, and one null side is unequal.
        /// Otherwise elements are compared in order, so [A,B] differs from [B,A].
        /// </summary>
        private static bool ListEquals<T>(List<T> left, List<T> right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            return left != null && right != null && left.SequenceEqual(right);
        }
    }
}
