/*
 * Defines the event for a zone in the active state. Its attributes tell the event system how to
 * save it, send it to the archive server, place it under the activity monitoring branch of the
 * event tree and name it, and they keep it out of scenarios. The zone frame and id come from the
 * shared base event.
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
    /// Событие активной зоны
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.AutodetectedOnly, "ActivityMonitoring", EventGenerationFrequency.Low)]
    [DistributeEventOnArchiveServer(true, false)]
    [EventTreePath("EventTree.Analysers", "EventTree.ActivityMonitoring")]
    [EventLocalizedName("Plugins.ActivityMonitoring.ActiveZoneName")]
    [EventNotUseInScenarios]
    [EventSource("C1E048A3-362B-4902-B588-51EA50A4B497")]
    [Guid("74B6545A-08C7-4175-BDE0-917B54133BCF")]
    public class ActivityMonitoringActiveEvent : ActivityMonitoringBaseEvent
    {
        public ActivityMonitoringActiveEvent([NotNull] Rect zoneFrame, Guid zoneId)
        :base(zoneFrame, zoneId)
        {
        }

        [NotNull]
        public override EventTextDescription GetDescription([NotNull]IToStringConverter converter)
        {
            string zoneName;
            // The converter turns the zone id into a display name. When no zone matches, a
            // localized placeholder name takes its place.
            if (!converter.TryConvertToVideoAnalystZoneNameWithPredifiendChannelId(ZoneId, out zoneName))
                zoneName = Strings.UnifiedLog.UnfindedZoneName;

            // The text is the localized active-zone comment, a colon and the zone name in quotes,
            // as in Comment: "Zone 1".
            return new EventTextDescription(string.Format("{0}: \"{1}\"", Strings.Plugins.ActivityMonitoring.ActiveZoneEventComment, zoneName));
        }
    }
}
