/*
 * Field-free sealed raw event; unlike the other events here it has no Guid or
 * EventNotUseInScenarios attribute.
 */
namespace PeopleCounting3D.Common.Events
{
    using System;
    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [GardalorSerializable]
    public sealed class KeepAliveDueEvent : RawEvent
    {
    }
}
