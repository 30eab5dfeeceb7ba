/*
 * Serializable raw event carrying two long counts, InCount and OutCount, set once in the
 * constructor and read-only afterwards, and marked EventNotUseInScenarios.
 */
namespace PeopleCounting3D.Common.Events
{
    using System;
    using System.Runtime.InteropServices;
    using Gardalor.RealTimeFrameProviding;

    [Guid("4161A0BC-A047-4ABB-B2AF-8864921CEFEA")]
    [Serializable]
    [EventNotUseInScenarios]
    [GardalorSerializable]
    public class CountersUpdatedEvent : RawEvent
    {
        public CountersUpdatedEvent(long inCount, long outCount)
        {
            InCount = inCount;
            OutCount = outCount;
        }

        public long InCount { get; }

        public long OutCount { get; }
    }
}
