/*
 * Settings types for queue counting. ChannelSpecificSettings holds the list of QueueDetectionZone
 * entries that the validator checks and the REST converter reads and writes. Each zone bundles its
 * contour, smoothing, sensitivity and alert limit, and takes its Name from the contour. QueueZone
 * is the plain zone-number and count pair decoded from QueueCountEvent comments.
 */
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

namespace QueueCounter.Common
{
    [Serializable]
    [GardalorSerializable]
    public struct QueueZone
    {
        public int ZoneNumber;
        public int Count;
    }

    [Serializable]
    [GardalorSerializable] 
    public sealed class ChannelSpecificSettings
    {
        public List<QueueDetectionZone> DetectionZones { get; }

        public ChannelSpecificSettings(List<QueueDetectionZone> detectionZones)
        {
            DetectionZones = detectionZones;
        }
        
        /// <summary>
        /// Shares the same list instance as the source, so adding or removing zones through either
        /// object affects both.
        /// </summary>
        public ChannelSpecificSettings(ChannelSpecificSettings settings)
        {   
            DetectionZones = settings.DetectionZones;
        }

        public static ChannelSpecificSettings GetDefaultSettings()
        {
            var detectionZones = new List<QueueDetectionZone> {QueueDetectionZone.GetDefaultZone()};
            return new ChannelSpecificSettings(detectionZones);
        }
    }

    [Serializable]
    [GardalorSerializable]
    public sealed class QueueDetectionZone
    {
        public GUISDK.ZonePolygon Contour { get; }
        public bool ShouldAlertOnMaxCount { get; }
        public int MaxAllowedCount { get; }
        public Sensitivity Sensitivity { get; }
        public SmoothingMode SmoothingMode { get; }

        private readonly Guid _id;

        public QueueDetectionZone(Guid id, GUISDK.ZonePolygon contour, SmoothingMode smoothingMode, Sensitivity sensitivity, int maxAllowedCount, bool shouldAlertOnMaxCount)
        {
            _id = id;
            Contour = contour;
            SmoothingMode = smoothingMode;
            Sensitivity = sensitivity;
            MaxAllowedCount = maxAllowedCount;
            ShouldAlertOnMaxCount = shouldAlertOnMaxCount;
        }
        
        public Guid Id => _id;
        /// <summary>
        /// Read from the contour on each access; this is the name that the validator's regex
        /// checks.
        /// </summary>
        public string Name => Contour.Name;

        /// <summary>
        /// Each call creates a new Guid, so separate default zones get different Ids.
        /// </summary>
        public static QueueDetectionZone GetDefaultZone()
        {
            // The name is the localized default zone name followed by " 1". The other defaults are
            // 10-second smoothing, medium sensitivity, MaxAllowedCount 0 and alerts turned off.
            var contour = new GUISDK.ZonePolygon(Localization.Strings.BrirarelSDK.ZoneDefaultName + " 1");
            var zone =new QueueDetectionZone(
                Guid.NewGuid(),
                contour,
                Common.SmoothingMode.Interval10Sec,
                Common.Sensitivity.Medium,
                0,
                false);
            
            return zone;
        }
    }
}
