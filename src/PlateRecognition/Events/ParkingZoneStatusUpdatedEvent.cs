using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace PlateRecognition.Events
{
    /// <summary>
    /// A car came into or went out of a parking zone: the zone, the plate, the direction (1 in, -1 out, as 091's
    /// DirectionItem) and the number of cars in the zone after it. The counting reports search the archive for it by
    /// its GUID; the zone id is its column 0 (ParkingCountingReportSettingsVm.FillZoneOptions), the plate its column 1.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [Guid("7D3F5C2A-4B1E-4E8F-9C6A-2F0B8E1D5A94")]
    public class ParkingZoneStatusUpdatedEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0, true)]
        public Guid ZoneId;

        [EventFieldSaveableOrScenariesUsable(1, true)]
        public string PlateText;

        public int Direction;

        public long CarCount;
    }
}
