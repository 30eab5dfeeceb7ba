/*
 * Holds the filter and schedule settings for a plate report: car groups, directions, period,
 * report type, time intervals, channels, parking lots, chart step and content type. Construction
 * goes through GetDefaultSettings or a copy constructor. The OnDeserialized hook fills in any null
 * interval, channel or parking lists. Two equality paths exist: the interface Equals compares
 * groups, directions and period, and Equals(object), == and != also compare the report type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AutoVPRSPlugin.Core.Events;
using PlateRecognition.Common;
using PlateRecognition.Report.Parking.Counting;
using Gardalor.Action_;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.Common;
using PlateRecognition.Settings;

namespace AutoVPRSPlugin
{
	[Serializable]
	[GardalorSerializable]
	public class PlateScheduledReportSettings : IEquatable<IScheduledReportSettings>, IScheduledReportSettings
	{
		/// <summary>
		/// Readonly only fixes the reference; callers can still change list contents through the
		/// getters.
		/// </summary>
		private readonly List<Directions> _directionForPlateNumbers;
		private readonly List<CarGroup> _groups;
		private ReportPeriod _period;
		private ScheduledReportType _scheduledReportType;
		[OptionalField]
		private List<TimeInterval> _intervals;
		[OptionalField]
		private List<Guid> _channelIds;
		[OptionalField]
		private ScheduledReportContentType _scheduledReportContentType;
		[OptionalField]
		private ChartStep _chartStep;
		[OptionalField]
		private List<Guid> _parkingIds;

		/// <summary>
		/// Leaves the period, intervals and channel ids unset, at null or their defaults; only the
		/// parking list is created.
		/// </summary>
		public PlateScheduledReportSettings(List<CarGroup> groups, 
			List<Directions> directionForPlateNumbers, 
			ScheduledReportContentType scheduledReportContentType)
		{
			_groups = groups;
			_directionForPlateNumbers = directionForPlateNumbers;
			_scheduledReportContentType = scheduledReportContentType;
			_parkingIds = new List<Guid>();
		}

		/// <summary>
		/// Copies references from a fresh default instance, so Period stays null and Intervals and
		/// ChannelIds stay null until deserialization or a setter fills them.
		/// </summary>
		public PlateScheduledReportSettings()
		{
			PlateScheduledReportSettings defaultSettings = GetDefaultSettings();
			_period = defaultSettings.Period;
			_groups = defaultSettings.Groups;
			_scheduledReportType = defaultSettings.ScheduledReportType;
			_chartStep = defaultSettings.ChartStep;
			_parkingIds = defaultSettings.ParkingIds;
			_directionForPlateNumbers = defaultSettings._directionForPlateNumbers;
			_scheduledReportContentType = defaultSettings.ScheduledReportContentType;
		}

		/// <summary>
		/// Makes new lists rather than sharing them. The source's Period, Intervals, ChannelIds and
		/// ParkingIds must be non-null, since the code reads or copies each one without a check.
		/// </summary>
		public PlateScheduledReportSettings(PlateScheduledReportSettings settings)
		{
			_directionForPlateNumbers = new List<Directions>(settings.DirectionForPlateNumbers);
			_groups = new List<CarGroup>(settings.Groups);
			_scheduledReportContentType = settings.ScheduledReportContentType;
			_scheduledReportType = settings.ScheduledReportType;
			_chartStep = settings.ChartStep;
			Period = new ReportPeriod(settings.Period.EndTimeUtc, settings.Period.PeriodLength);
			_intervals = new List<TimeInterval>(settings.Intervals);
			_channelIds = new List<Guid>(settings.ChannelIds);
			_parkingIds = new List<Guid>(settings.ParkingIds);
		}

		public static PlateScheduledReportSettings GetDefaultSettings()
		{
			var contentType = ScheduledReportContentType.Standard;
			return new PlateScheduledReportSettings(new List<CarGroup>(), new List<Directions>(), contentType);
		}

		public List<Directions> DirectionForPlateNumbers => _directionForPlateNumbers;
		public List<CarGroup> Groups => _groups;
		public ScheduledReportContentType ScheduledReportContentType => _scheduledReportContentType;
		public ReportPeriod Period
		{
			get { return _period; }
			set { _period = value; }
		}

		public ScheduledReportType ScheduledReportType
		{
			get { return _scheduledReportType; }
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

		public ChartStep ChartStep
		{
			get { return _chartStep; }
			set { _chartStep = value; }
		}

		public List<Guid> ParkingIds
		{
			get { return _parkingIds; }
			set { _parkingIds = value; }
		}

		/// <summary>
		/// Static object.Equals handles null operands, then reaches the virtual Equals(object)
		/// override.
		/// </summary>
		public static bool operator ==(PlateScheduledReportSettings left, PlateScheduledReportSettings right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(PlateScheduledReportSettings left, PlateScheduledReportSettings right)
		{
			return !Equals(left, right);
		}

		/// <summary>
		/// Returns false for null or any type other than PlateScheduledReportSettings. Otherwise it
		/// compares groups and directions element by element and the period through object.Equals.
		/// Report type, intervals and channels are not compared.
		/// </summary>
		public bool Equals(IScheduledReportSettings other)
		{
			if (ReferenceEquals(other, null))
				return false;
			var settings = other as PlateScheduledReportSettings;
			if (ReferenceEquals(settings, null))
				return false;

			if (ReferenceEquals(this, other)) 
				return true;
			
			return Groups.SequenceEqual(settings.Groups) 
				&& DirectionForPlateNumbers.SequenceEqual(settings.DirectionForPlateNumbers) 
				&& Equals(Period, other.Period);
		}

		/// <summary>
		/// Every combination of settings is reported as valid.
		/// </summary>
		public bool IsValid()
		{
			return true;
		}

		/// <summary>
		/// Requires the exact runtime type, then uses the protected overload, which also compares
		/// the report type.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((PlateScheduledReportSettings)obj);
		}

		/// <summary>
		/// Hashes list counts instead of contents, which stays consistent with equality. With 2
		/// directions, 1 group and no period, the value is 315615 before the report type is folded
		/// in.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = _directionForPlateNumbers?.Count ?? 0;
				hashCode = (hashCode * 397) ^ (_groups?.Count ?? 0);
				hashCode = (hashCode * 397) ^ (_period?.GetHashCode() ?? 0);
				hashCode = (hashCode * 397) ^ (int)_scheduledReportType;
				return hashCode;
			}
		}

		protected bool Equals(PlateScheduledReportSettings other)
		{
			return ListEquals(_directionForPlateNumbers, other._directionForPlateNumbers) 
				&& ListEquals(_groups, other._groups) && Equals(_period, other._period) 
				&& _scheduledReportType == other._scheduledReportType;
		}

		/// <summary>
		/// Two null lists are equal, one null list is unequal, and otherwise the items are compared
		/// in order.
		/// </summary>
		private static bool ListEquals<T>(List<T> left, List<T> right)
		{
			if (ReferenceEquals(left, right)) return true;
			return left != null && right != null && left.SequenceEqual(right);
		}

        /// <summary>
        /// Fills in missing collections after deserialization; an absent or empty interval list
        /// becomes a single one-day interval starting at DateTime.MinValue.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (Intervals == null || !Intervals.Any())
                Intervals = new List<TimeInterval> { new TimeInterval(DateTime.MinValue, DateTime.MinValue.AddDays(1)) };
            if (ChannelIds == null)
                ChannelIds = new List<Guid>();
            if (ParkingIds == null)
                ParkingIds = new List<Guid>();
        }
    }
}
