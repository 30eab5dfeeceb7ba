/*
 * Serializable settings for a scheduled people-counting report: report period, aggregation period
 * and report type, plus optional time intervals and channel ids. The parameterless constructor
 * copies period, aggregation and type from GetDefaultSettings, whose one-hour constructor sets
 * only the aggregation. The copy constructor builds a new ReportPeriod and new lists. The
 * operators and object.Equals compare aggregation period, report period and report type, the
 * interface Equals compares only the first two, and none of them looks at intervals or channels.
 * Deserialization fills missing lists with defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Gardalor;
using Gardalor.Action_;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.Common;
using CommonTools.ScheduledReports;

namespace PeopleCounting.Common
{
	[Serializable]
	[GardalorSerializable]
	public class PeopleCountingScheduledReportSettings : IEquatable<IScheduledReportSettings>, IScheduledReportSettings
	{
		/// <summary>
		/// Caps how many aggregation buckets one report period may contain.
		/// </summary>
		[NonSerialized]
		public static readonly int MaxValueCountOnChart = 125;

		public PeopleCountingScheduledReportSettings()
		{
			// The defaults come from the TimeSpan constructor, so period and type keep their
			// default values and both lists stay null.
			var defaultSettings = GetDefaultSettings();
			_reportPeriod = defaultSettings.Period;
			_aggregatePeriod = defaultSettings.AgregatePeriod;
			_scheduledReportType = defaultSettings.ScheduledReportType;
		}

		public PeopleCountingScheduledReportSettings(TimeSpan agregatePeriod)
		{
			_aggregatePeriod = agregatePeriod;
		}

		public PeopleCountingScheduledReportSettings(PeopleCountingScheduledReportSettings settings)
		{
			// The source's Intervals and ChannelIds must be non-null, because new List throws
			// ArgumentNullException on a null collection.
			_reportPeriod = new ReportPeriod(settings.Period.EndTimeUtc, settings.Period.PeriodLength);
			_aggregatePeriod = settings.AgregatePeriod;
			ScheduledReportType = settings.ScheduledReportType;
			_intervals = new List<TimeInterval>(settings._intervals);
			_channelIds = new List<Guid>(settings.ChannelIds);
		}

		public ReportPeriod Period { get => _reportPeriod; set => _reportPeriod = value; }

		public TimeSpan AgregatePeriod { get => _aggregatePeriod; set => _aggregatePeriod = value; }

		public ScheduledReportType ScheduledReportType { get => _scheduledReportType; set => _scheduledReportType = value; }

		[OptionalField]
		private List<TimeInterval> _intervals;

		public List<TimeInterval> Intervals
		{
			get => _intervals;
			set => _intervals = value;
		}

		[OptionalField]
		private List<Guid> _channelIds;

		public List<Guid> ChannelIds
		{
			get => _channelIds;
			set => _channelIds = value;
		}

		public PeriodType AgregatePeriodType
		{
			// Recomputed from AgregatePeriod on every read.
			get => PeriodHelper.GetPeriodType(AgregatePeriod);
		}

		private ReportPeriod _reportPeriod;
		private TimeSpan _aggregatePeriod;
		private ScheduledReportType _scheduledReportType;


		public static bool operator ==(PeopleCountingScheduledReportSettings left, PeopleCountingScheduledReportSettings right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(PeopleCountingScheduledReportSettings left, PeopleCountingScheduledReportSettings right)
		{
			return !Equals(left, right);
		}

		public static PeopleCountingScheduledReportSettings GetDefaultSettings()
		{
			return new PeopleCountingScheduledReportSettings(TimeSpan.FromHours(1));
		}

		public bool IsValid()
		{
			var isPeriodLengthPositive = _reportPeriod.PeriodLength > TimeSpan.Zero;


			// A 24-hour period with 10-minute aggregation gives 144 buckets and fails; 1-hour
			// aggregation gives 24 and passes.
			var agregateCountsAreLessThanMaxValueCountOnReport = _reportPeriod.PeriodLength.TotalSeconds / AgregatePeriod.TotalSeconds <= MaxValueCountOnChart;
			var isAgregatePeriodCorrect = AgregatePeriod > TimeSpan.Zero && AgregatePeriod <= _reportPeriod.PeriodLength && agregateCountsAreLessThanMaxValueCountOnReport;

			return isPeriodLengthPositive && isAgregatePeriodCorrect;
		}

		public bool Equals(IScheduledReportSettings other)
		{
			if (ReferenceEquals(other, null)) return false;
			var otherPeopleCountingScheduledReportSettings = other as PeopleCountingScheduledReportSettings;

			if (ReferenceEquals(otherPeopleCountingScheduledReportSettings, null)) return false;
			if (ReferenceEquals(this, other)) return true;

			return AgregatePeriod.Equals(otherPeopleCountingScheduledReportSettings.AgregatePeriod) && Equals(Period, other.Period);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((PeopleCountingScheduledReportSettings)obj);
		}

		public override int GetHashCode()
		{
			var hashCode = AgregatePeriod.GetHashCode();
			// Multiplying by 397 before each XOR spreads the three fields' hash bits.
			hashCode = (hashCode * 397) ^ (Period?.GetHashCode() ?? 0);
			hashCode = (hashCode * 397) ^ (int)ScheduledReportType;
			return hashCode;
		}

		protected bool Equals(PeopleCountingScheduledReportSettings other)
		{
			// Unlike the interface Equals, this overload also requires equal report types.
			return AgregatePeriod.Equals(other.AgregatePeriod) && Equals(Period, other.Period) && ScheduledReportType == other.ScheduledReportType;
		}

		[OnDeserialized]
		void OnDeserialized(StreamingContext context)
		{
			// OptionalField lets streams without these fields load. Empty or missing intervals are
			// replaced by one interval spanning one day from DateTime.MinValue.
			if (Intervals == null || !Intervals.Any())
			{
				var actualTimeInterval = new List<TimeInterval>();

				actualTimeInterval.Add(new TimeInterval(DateTime.MinValue, DateTime.MinValue.AddDays(1)));

				Intervals = actualTimeInterval;
			}
			if (ChannelIds == null)
			{
				// A missing channel list becomes empty, so readers need not check for null.
				ChannelIds = new List<Guid>();
			}
		}
	}
}
