/*
 * Per-channel detection settings: the alert rules, the minimum and maximum object size rects, a
 * zone and an advanced-tracking switch. Static helpers build the defaults and convert obsolete
 * settings, filling in a default alert rule. GetDetectionAndTrackingOptions derives the detector
 * flags from the stored values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using CommonTools.Algorithms.Tracking;
using CommonTools.DetectionAndTracking;
using GUISDK;
using static Localization.Strings.Common.Tracker;
using Point = System.Windows.Point;

namespace HardHatDetection.Common
{
    [Serializable]
    [GardalorSerializable]
    public sealed class ChannelSpecificSettings : SettingsBase
    {
        private readonly List<AlertInfo> _alertInfos;
        private readonly Rect _minObjectSize;
        private readonly Rect _maxObjectSize;
        private readonly ZoneBase _zone;
        private readonly bool _useAdvancedTracking;

        /// <summary>
        /// No argument is validated or copied; the list and the zone are held by reference.
        /// </summary>
        public ChannelSpecificSettings(List<AlertInfo> alertInfos, Rect minObjectSize, Rect maxObjectSize, ZoneBase zone, bool useAdvancedTracking)
        {
            _alertInfos = alertInfos;
            _minObjectSize = minObjectSize;
            _maxObjectSize = maxObjectSize;
            _zone = zone;
            _useAdvancedTracking = useAdvancedTracking;
        }

        /// <summary>
        /// Shallow copy: the new instance shares the AlertInfos list and the Zone object with the
        /// source.
        /// </summary>
        public ChannelSpecificSettings(ChannelSpecificSettings from)
        {
            _alertInfos = from.AlertInfos;
            _minObjectSize = from.MinObjectSize;
            _maxObjectSize = from.MaxObjectSize;
            _zone = from.Zone;
            _useAdvancedTracking = from.UseAdvancedTracking;
        }

        public List<AlertInfo> AlertInfos
        {
            get { return _alertInfos; }
        }

        public Rect MinObjectSize
        {
            get { return _minObjectSize; }
        }

        public Rect MaxObjectSize
        {
            get { return _maxObjectSize; }
        }

        public ZoneBase Zone
        {
            get { return _zone; }
        }

        public bool UseAdvancedTracking
        {
            get { return _useAdvancedTracking; }
        }

        /// <summary>
        /// Builds one default alert rule and size rects given as (x, y, width, height): min
        /// 0.05×0.05 at (0.1, 0.1) and max 0.7×0.7 at (0.2, 0.2). Advanced tracking is off.
        /// </summary>
        public static ChannelSpecificSettings GetDefaultSettings()
        {
            List<AlertInfo> alertInfos = new List<AlertInfo>();
            alertInfos.Add(GetDefaultAlertInfo());

            var minObjSize = new Rect(0.1f, 0.1f, 0.05f, 0.05f);
            var maxObjSize = new Rect(0.2f, 0.2f, 0.7f, 0.7f);
            var zone = new ZoneBase();
            return new ChannelSpecificSettings(alertInfos, minObjSize, maxObjSize, zone, false);
        }

        private static AlertInfo GetDefaultAlertInfo()
        {
            // A fresh Guid on every call, so two default alert rules never share a zone id.
            var guid = Guid.NewGuid();
            string alertZoneName = TrackerUtils.AlertTypeZone;
            // The corners of the unit square (0,0), (1,0), (1,1), (0,1), matching the FullArea
            // zone type.
            List<Point> alertZonePoints = new List<Point>(4)
            {
                new Point(0, 0),
                new Point(1, 0),
                new Point(1, 1),
                new Point(0, 1)
            };
            var alertZone = new AlertZone(guid, alertZoneName, AlertZoneType.FullArea, alertZonePoints, AlertZoneDirection.Both);
            List<Color> workwearColors = new List<Color>() { Color.White };
            // Only hard hat detection is enabled; White is the single allowed workwear colour.
            return new AlertInfo(true, false, false, workwearColors, alertZone);
        }

        /// <summary>
        /// A null input gives full defaults. Otherwise the old sizes and zone are kept, one default
        /// alert rule is added and advanced tracking is off, because the old layout has neither.
        /// </summary>
        internal static ChannelSpecificSettings ConvertFromOldSettings(ObsoleteChannelSettings oldSettings)
        {
            if (oldSettings == null)        return GetDefaultSettings();
            return new ChannelSpecificSettings(new List<AlertInfo>() { GetDefaultAlertInfo() },
                oldSettings.MinObjectSize, oldSettings.MaxObjectSize, oldSettings.Zone, false);
        }


        /// <summary>
        /// Always includes EvenOddFrameDetectionOn. For example, with UseAdvancedTracking true and
        /// one rule that has DetectClothesColor set, the result is AttributesNotSetted | TrackingOn
        /// | EvenOddFrameDetectionOn | TrackingAttributesOn.
        /// </summary>
        public DetectionAndTrackingOptions GetDetectionAndTrackingOptions
        {
            get
            {
                var detectNone = DetectionAndTrackingOptions.AttributesNotSetted;
                var trackingOption = UseAdvancedTracking
                    ? DetectionAndTrackingOptions.TrackingOn
                    : DetectionAndTrackingOptions.TrackingOff;
                var additionalFlags = DetectionAndTrackingOptions.EvenOddFrameDetectionOn;
                // LINQ Any throws if AlertInfos is null.
                if (AlertInfos.Any(alertInfo => alertInfo.DetectClothesColor)) additionalFlags |= DetectionAndTrackingOptions.TrackingAttributesOn;
                return detectNone | trackingOption | additionalFlags;
            }
        }
    }
}
