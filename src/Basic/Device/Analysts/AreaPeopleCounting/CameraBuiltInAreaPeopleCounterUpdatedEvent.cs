/*
 * Carries the state of one counting area from the camera's built-in area people counting: the area
 * number, the current people count, an alarm flag and the area outline as a list of points. The
 * constructor sets every value once, and the properties expose them read-only. The list reference
 * is stored as passed, so later changes to that list are seen through AreaNormalizedPoints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.AreaPeopleCounting
{
    [Serializable]
    [GardalorSerializable]
    [Gardalor.RealTimeFrameProviding.EventNotUseInScenarios]
    [Guid("ECAE5AD3-AFBC-4363-8ADF-740E4DE6A281")]
    public class CameraBuiltInAreaPeopleCounterUpdatedEvent : RawEvent
    {
        public CameraBuiltInAreaPeopleCounterUpdatedEvent(
            int areaId,
            int areaPeopleCount,
            bool isAreaAlarm,
            List<PointF> areaNormalizedPoints)
        {
            AreaId = areaId;
            AreaPeopleCount = areaPeopleCount;
            IsAreaAlarm = isAreaAlarm;
            AreaNormalizedPoints = areaNormalizedPoints;
        }

        public int AreaId { get; }
        public int AreaPeopleCount { get; }
        public bool IsAreaAlarm { get; }
        public List<PointF> AreaNormalizedPoints { get; }
    }
}
