/*
 * The warning event for an abandoned object. It has the same fields as the alert event and adds no
 * members. It differs only in its attributes, which keep it out of scenarios, and it has no
 * description override.
 */
namespace AbandonedObject.Common
{
    using System;
    using System.Windows;

    using Gardalor.RealTimeFrameProviding;

    [System.Runtime.InteropServices.GuidAttribute("AF3C58E2-68B4-4B7C-8C5A-F01B89B6DBC1")]
    [Serializable]
    [GardalorSerializable]
    [EventNotUseInScenarios]
    [DistributeEventOnArchiveServer(true, false)]
    public class AbandonedObjectWarningEvent : AbandonedObjectEvent
    {
        public AbandonedObjectWarningEvent(System.Guid id, System.Guid zoneId, Rect rect, System.DateTime appearanceTime) : base(id, zoneId, rect, appearanceTime)
        {
        }
    }
}
