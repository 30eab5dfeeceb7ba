/*
 * An event carrying a rectangle and an object Id, without the zone or appearance time that
 * AbandonedObjectEvent adds. It is kept out of scenarios.
 */
namespace AbandonedObject.Common
{
    using System;
    using System.Windows;

    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [EventNotUseInScenarios]
    [GardalorSerializable]
    [DistributeEventOnArchiveServer(true, false)]
    public class StaticObjectEvent : RectContainingEvent
    {
        public Guid Id;

        public StaticObjectEvent(Rect rect, Guid id)
        {
            this.Rect = rect;
            this.Id = id;
        }
    }
}
