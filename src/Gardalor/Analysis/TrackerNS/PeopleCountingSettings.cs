using System;
using System.Collections.Generic;

namespace Gardalor.Analysis.TrackerNS
{
    /// <summary>What a people counting line counts: both ways, or only the entries or only the exits.</summary>
    public enum PeopleCountingVariant
    {
        Default,
        OnlyIn,
        OnlyOut
    }

    /// <summary>How a people counting line counts: the tracks of the moving objects crossing it, or the optical flow along it; the REST API names the ways of telling people apart (one by one, or also in groups).</summary>
    public enum PeopleCountingMethod
    {
        Zone,
        OpticalFlow,
        Direct,
        Mixed
    }

    /// <summary>How small an optical flow the counter takes for motion.</summary>
    public enum OpticalFlowSensitivity
    {
        Low,
        MediumLow,
        Medium,
        MediumHigh,
        High
    }

    /// <summary>The length of the periods the counts are summed over (reports, saved counter files).</summary>
    public enum PeopleCountingReportPeriodDuration
    {
        Minute,
        Hour,
        Day,
        Week,
        Month,
        NotDefined
    }

    /// <summary>A counter reset period: its type and its length (none for NonStop).</summary>
    public class CntResetPeriod
    {
        public CntResetPeriod(CntResetPeriodType type)
        {
            RPType = type;
        }

        public CntResetPeriodType RPType { get; private set; }

        public TimeSpan Period
        {
            get
            {
                switch (RPType)
                {
                    case CntResetPeriodType.HalfDay:
                        return TimeSpan.FromHours(12);
                    case CntResetPeriodType.Day:
                        return TimeSpan.FromDays(1);
                    case CntResetPeriodType.Week:
                        return TimeSpan.FromDays(7);
                    default:
                        return TimeSpan.Zero;
                }
            }
        }
    }

    /// <summary>
    /// A zone whose occupancy the people counters of its channels keep (entries less exits); over MaxCount (0: no
    /// limit) it raises an alert.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class PeopleCountingZone
    {
        public PeopleCountingZone(string zoneName)
        {
            ZoneId = Guid.NewGuid();
            ZoneName = zoneName;
            AttachedChannels = new List<Guid>();
        }

        public PeopleCountingZone(PeopleCountingZone zone)
        {
            ZoneId = zone.ZoneId;
            ZoneName = zone.ZoneName;
            MaxCount = zone.MaxCount;
            AttachedChannels = new List<Guid>(zone.AttachedChannels);
        }

        public Guid ZoneId { get; set; }

        public string ZoneName { get; set; }

        public long MaxCount { get; set; }

        public List<Guid> AttachedChannels { get; set; }
    }

    /// <summary>The people counter's general settings (all channels): the counters' reset and the counting zones.</summary>
    [Serializable]
    [GardalorSerializable]
    public class GeneralSettings
    {
        public CntResetPeriodType CountingPeriodType { get; set; } = CntResetPeriodType.NonStop;

        /// <summary>When the counters are set to zero (local time; the period counts from it).</summary>
        public DateTime ZeroCountingTime { get; set; } = DateTime.Today;

        public List<PeopleCountingZone> CountingZones { get; set; } = new List<PeopleCountingZone>();
    }
}
