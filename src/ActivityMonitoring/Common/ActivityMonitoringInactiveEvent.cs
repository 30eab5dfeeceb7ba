/*
 * Defines the event for a zone in the inactive state, mirroring the active-zone event. Unlike that
 * event, this one is marked for the HTTP API and is not excluded from scenarios. The zone frame
 * and id come from the shared base event.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using JetBrains.Annotations;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Localization;
using Strings = Localization.Strings;

namespace ActivityMonitoring.Common
{
    /// <summary>
    /// Событие неактивной зоны
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.AutodetectedOnly, "ActivityMonitoring", EventGenerationFrequency.Low)]
    [EventIsUsedInHttpApi]
    [DistributeEventOnArchiveServer(true, false)]
    [EventTreePath("EventTree.Analysers", "EventTree.ActivityMonitoring")]
    [EventLocalizedName("Plugins.ActivityMonitoring.InactiveZoneName")]
    [EventSource("C1E048A3-362B-4902-B588-51EA50A4B497")]
    [Guid("463FB0AF-4273-40A1-BD42-90CE564D847A")]
    public class ActivityMonitoringInactiveEvent : ActivityMonitoringBaseEvent
    {
        public ActivityMonitoringInactiveEvent([NotNull] Rect zoneFrame, Guid zoneId)
        :base(zoneFrame, zoneId)
        {
        }

        [NotNull]
        public override EventTextDescription GetDescription([NotNull]IToStringConverter converter)
        {
            string zoneName;
            // The zone id is resolved to a display name through the converter. If the lookup
            // fails, the localized placeholder for an unfound zone is used.
            if (!converter.TryConvertToVideoAnalystZoneNameWithPredifiendChannelId(ZoneId, out zoneName))
                zoneName = Strings.UnifiedLog.UnfindedZoneName;

            // The text is the localized inactive-zone comment, a colon and the zone name in
            // quotes, as in Comment: "Zone 2".
            return new EventTextDescription(string.Format("{0}: \"{1}\"", Strings.Plugins.ActivityMonitoring.InactiveZoneEventComment, zoneName));
        }
    }
}
