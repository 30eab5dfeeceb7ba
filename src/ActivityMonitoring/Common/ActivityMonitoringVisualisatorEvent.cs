/*
 * Event carrying a zone's frame, its id and an integer activity level. Unlike the report event,
 * its level field has no save attribute, and the class gives no text description of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor.RealTimeFrameProviding;

namespace ActivityMonitoring.Common
{
    /// <summary>
    /// Данные о среднем уровне активности
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventNotUseInScenarios]
    [DistributeEventOnArchiveServer(true, false)]
    [EventSource("C1E048A3-362B-4902-B588-51EA50A4B497")]
    [Guid("DB23D00F-CE8F-59A4-B7A2-D9C2651515E3")]
    public class ActivityMonitoringVisualisatorEvent : ActivityMonitoringBaseEvent
    {
        // ReSharper disable once InconsistentNaming
        public int ZoneActivity;

        public ActivityMonitoringVisualisatorEvent(Rect zoneFrame, Guid zoneId, int zoneActivity)
        : base(zoneFrame, zoneId)
        {
            // The level is stored exactly as passed, with no range check.
            ZoneActivity = zoneActivity;
        }
    }
}
