/*
 * Field-free raw event with a fixed GUID, marked EventNotUseInScenarios; its type alone is the
 * message.
 */
namespace PeopleCounting3D.Common.Events
{
    using System;
    using System.Runtime.InteropServices;
    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [Guid("49169040-7E22-4BD5-9EF9-A766E1492731")]
    [EventNotUseInScenarios]
    [GardalorSerializable]
    public class ConnectionEstablishedEvent : RawEvent
    {
    }
}
