/*
 * Shared base for zone events that stores the zone frame in the inherited Rect and keeps the zone
 * id. The active and inactive events use that id to look up the zone name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using JetBrains.Annotations;

namespace ActivityMonitoring.Common
{
    /// <summary>
    /// Базовый класс для событий мониторинга активности
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public abstract class ActivityMonitoringBaseEvent : RectContainingEvent
    {
        /// <summary>
        /// These attributes mark ZoneId as a saved field and tie its Guid to video analyst zones
        /// with the same source Guid that the derived events declare.
        /// </summary>
        [EventFieldSaveableOrScenariesUsable(4, false, true)]
        [EventFieldLocalizedName("BrirarelSDK.ZoneDefaultName")]
        [EventGuidDescriptionForVideoAnalystZones("C1E048A3-362B-4902-B588-51EA50A4B497")]
        // ReSharper disable once InconsistentNaming
        public Guid ZoneId;

        protected ActivityMonitoringBaseEvent([NotNull] Rect zoneFrame, Guid zoneId)
        {
            Rect = zoneFrame;
            ZoneId = zoneId;
        }
    }
}
