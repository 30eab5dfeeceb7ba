/*
 * Field-free raw event with its own fixed GUID, marked EventNotUseInScenarios; its type alone is
 * the message.
 */
namespace PeopleCounting3D.Common.Events
{
    using System;
    using System.Runtime.InteropServices;
    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [Guid("34C158E1-66DE-42D4-88E9-506C83C0517B")]
    [EventNotUseInScenarios]
    [GardalorSerializable]
    public class ConnectionLostEvent : RawEvent
    {
    }
}
