/*
 * Settings for a scheduled face report: the groups to include, whether only recognized faces are
 * shown, the period, the report type, time intervals and channel ids. Equals and GetHashCode use
 * only the groups, the period and the recognized-only flag. So settings that differ only in report
 * type, intervals or channels compare equal. When deserialized data has no intervals or channel
 * ids, OnDeserialized supplies one 24-hour interval and an empty channel list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Gardalor;
using Gardalor.Action_;
using Gardalor.ScheduledReports;
using FaceRecognition.Common;

namespace FaceRecognition.Settings
{
    [Serializable, GardalorSerializable()]
    public class FaceRecognitionScheduledReportSettings : IEquatable<IScheduledReportSettings>, IScheduledReportSettings
    {
        /// <summary>
        /// Only the reference is readonly. Groups hands out this same list, so callers can add or
        /// remove groups in place.
        /// </summary>
        private readonly List<FaceGroup> _groups;
        private bool _showOnlyRecognizedFaces;
        private ReportPeriod _reportPeriod;
        private ScheduledReportType _scheduledReportType;

        [OptionalField]
        private List<TimeInterval> _intervals;
        [OptionalField]
        private List<Guid> _channelIds; 

        /// <summary>
        /// Period, report type, Intervals and ChannelIds are left at their defaults, so Period,
        /// Intervals and ChannelIds are null. The groups are copied into a new list, so a null
        /// argument throws ArgumentNullException.
        /// </summary>
        public FaceRecognitionScheduledReportSettings(bool showOnlyRecognizedFaces, IEnumerable<FaceGroup> groups)
        {
            _showOnlyRecognizedFaces = showOnlyRecognizedFaces;
            _groups = new List<FaceGroup>(groups);
        }

        /// <summary>
        /// Takes its values from GetDefaultSettings, which goes through the two-argument
        /// constructor. So Period is null, the report type is the enum default and Intervals and
        /// ChannelIds stay null. The empty group list is taken over as is.
        /// </summary>
        public FaceRecognitionScheduledReportSettings()
        {
            var defaultSettings = GetDefaultSettings();
            _reportPeriod = defaultSettings.Period;
            _scheduledReportType = defaultSettings.ScheduledReportType;
            _groups = defaultSettings.Groups;
            _showOnlyRecognizedFaces = defaultSettings.ShowOnlyRecognizedFaces;
        }

        /// <summary>
        /// The lists and the period are copied into new objects. The source's Period, Intervals and
        /// ChannelIds must all be non-null, or this throws.
        /// </summary>
        public FaceRecognitionScheduledReportSettings(FaceRecognitionScheduledReportSettings settings)
        {
            _showOnlyRecognizedFaces = settings.ShowOnlyRecognizedFaces;
            _groups = new List<FaceGroup>(settings.Groups);
            _reportPeriod = new ReportPeriod(settings.Period.EndTimeUtc, settings.Period.PeriodLength);
            _scheduledReportType = settings.ScheduledReportType;
            _intervals = new List<TimeInterval>(settings.Intervals);
            _channelIds = new List<Guid>(settings.ChannelIds); 
        }

        public bool ShowOnlyRecognizedFaces
        {
            get { return _showOnlyRecognizedFaces; }
            set { _showOnlyRecognizedFaces = value; }
        }

        public List<FaceGroup> Groups
        {
            get { return _groups; }
        }

        public ReportPeriod Period
        {
            get { return _reportPeriod; }
            set { _reportPeriod = value; }
        }

        public ScheduledReportType ScheduledReportType
        {
            get { return _scheduledReportType;}
            set { _scheduledReportType = value; }
        }

        public List<TimeInterval> Intervals
        {
            get { return _intervals; }
            set { _intervals = value; }
        }

        public List<Guid> ChannelIds
        {
            get { return _channelIds; }
            set { _channelIds = value; }
        }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a base
        /// instance; it then defers to Equals(IScheduledReportSettings).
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
            return Equals((FaceRecognitionScheduledReportSettings) obj);
        }

        public override int GetHashCode()
        {
            // Combines the flag, each group's Id in list order and the period with the
            // multiply-by-397 and XOR pattern, so group order changes the hash just as it changes
            // SequenceEqual. For example, true with no groups and a null period gives (1 * 397 ^
            // 0) * 397 ^ 0 = 157609.
            return (((ShowOnlyRecognizedFaces.GetHashCode() * 397) ^ (Groups != null ? Groups.Aggregate(0, (h, g) => (h * 397) ^ (g != null ? g.Id.GetHashCode() : 0)) : 0)) * 397) ^ (Period != null ? Period.GetHashCode() : 0);
        }

        public static FaceRecognitionScheduledReportSettings GetDefaultSettings()
        {
            return new FaceRecognitionScheduledReportSettings(false, new List<FaceGroup>());
        }

        public static bool operator ==(FaceRecognitionScheduledReportSettings left, FaceRecognitionScheduledReportSettings right)
        {
            // The static object.Equals returns true for two nulls and false for one null.
            // Otherwise it calls the overridden Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(FaceRecognitionScheduledReportSettings left, FaceRecognitionScheduledReportSettings right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Compares the groups element by element in order, the periods with static Equals (so two
        /// null periods match), and the flag. Groups must be non-null on both sides, or
        /// SequenceEqual throws.
        /// </summary>
        public bool Equals(IScheduledReportSettings other)
        {
            var settings = other as FaceRecognitionScheduledReportSettings;
            if (settings == null)
            {
                return false;
            }
            if (ReferenceEquals(this, settings))
            {
                return true;
            }

            var areAreaGroupsEquals = Groups.SequenceEqual(settings.Groups);
            var isReportPeriodEquals = Equals(Period, other.Period);
            var showOnlyRecognizedFacesEquals = ShowOnlyRecognizedFaces == settings.ShowOnlyRecognizedFaces;

            return areAreaGroupsEquals && isReportPeriodEquals && showOnlyRecognizedFacesEquals;
        }
        
        /// <summary>
        /// No checks are made; every instance reports itself as valid.
        /// </summary>
        public bool IsValid()
        {
            return true;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // A missing or empty interval list becomes one interval covering 24 hours from
            // DateTime.MinValue.
            if (Intervals == null || !Intervals.Any())
            {
                Intervals = new List<TimeInterval>
                {
                    new TimeInterval(DateTime.MinValue, DateTime.MinValue.AddDays(1))
                };
            }

            if (ChannelIds == null)
            {
                ChannelIds = new List<Guid>();
            }
        }
    }
}
