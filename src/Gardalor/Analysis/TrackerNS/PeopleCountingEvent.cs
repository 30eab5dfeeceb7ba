using System;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Analysis.TrackerNS
{
    /// <summary>
    /// The people counter's reading on a channel, archived as it changes: the visitors counted in and out so far
    /// (the people-counting plug-in registers it; the counters' reports and XML query read it back).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class PeopleCountingEvent : RawEvent
    {
        /// <summary>The tracker's counting: the channel counted on, and the period counted (UTC).</summary>
        public Guid AlertID { get; set; }

        public DateTime FirstTime { get; set; }

        public DateTime EndTime { get; set; }

        public long InCount { get; set; }

        public long OutCount { get; set; }
    }
}
