/*
 * JSON shape for REST settings: the root holds ChannelSettings, which holds the zone list. If
 * either is absent, the converter treats it as no zones sent.
 */
using System;
using System.Collections.Generic;

namespace QueueCounter.Common.Rest.Dto
{
    [Serializable]
    internal class QueueCounterRestChannelSettings
    {
        public List<QueueDetectionZone> DetectionZones { get; set; }
    }

    [Serializable]
    internal class RestPluginSettings
    {
        public QueueCounterRestChannelSettings ChannelSettings { get; set; }
    }
}
