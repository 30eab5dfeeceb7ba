/*
 * Raw event carrying one zone's id and its activity state for report data, with no frame. Both
 * fields are saved in the order 0 then 1 and are excluded from scenarios.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace ActivityMonitoring.Common
{
    /// <summary>
    /// Событие отправки данных для отчета
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.SaveWithScenario, "ActivityMonitoringProcess", EventGenerationFrequency.Low)]
    [EventNotUseInScenarios]
    [DistributeEventOnArchiveServer(true, false)]
    [EventSource("C1E048A3-362B-4902-B588-51EA50A4B497")]
    [Guid("CB23D00F-BE8F-49A4-A7A2-D9C2651515E3")]
    public class ActivityMonitoringReportEvent : RawEvent
    {
        [EventFieldSaveableOrScenariesUsable(0, false)]
        // ReSharper disable once InconsistentNaming
        public Guid ZoneId;
        
        [EventFieldSaveableOrScenariesUsable(1, false)]
        // ReSharper disable once InconsistentNaming
        public int ZoneActivity;

        /// <param name="zoneActivity">Активность</param>
        public ActivityMonitoringReportEvent(Guid zoneId, Activity zoneActivity)
        {
            ZoneId = zoneId;
            // The enum is stored as its int value, so Active becomes 0 and InActive becomes 1.
            // Readers cast it back to Activity to get the state.
            ZoneActivity = (int)zoneActivity;
        }
    }
}
