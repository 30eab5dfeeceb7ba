/*
 * Base of the warning and alert events. It carries the object Id, the zone Id and the appearance
 * time, together with the rectangle kept by RectContainingEvent. Id and ZoneId are marked for
 * saving and for the HTTP API, and AppearanceTime for ONVIF.
 */
namespace AbandonedObject.Common
{
    using System;
    using System.Windows;

    using Gardalor.RealTimeFrameProviding;

    using Guid = System.Guid;

    [Serializable]
    [GardalorSerializable]
    public class AbandonedObjectEvent : RectContainingEvent
    {
        [EventFieldSaveableOrScenariesUsable(4, false)]
        [EventFieldIsUsedInHttpApi]
        public Guid Id;

        [EventFieldLocalizedName("BrirarelSDK.ZoneDefaultName")]
        [EventGuidDescriptionForVideoAnalystZones("EDF48EE0-55B0-75C0-93A0-98E739AA6124")]
        [EventFieldSaveableOrScenariesUsable(5, false, true)]
        [EventFieldIsUsedInHttpApi]
        public Guid ZoneId;

        [EventFieldIsUsedInOnvif]
        public System.DateTime AppearanceTime;

        public AbandonedObjectEvent(Guid id, Guid zoneId, Rect rect, System.DateTime appearanceTime)
        {
            Id = id;
            ZoneId = zoneId;
            this.Rect = rect;
            this.AppearanceTime = appearanceTime;
        }
    }
}
