/*
 * Describes one monitoring zone built on a pixel map. After InitZone fills the map, the zone's
 * bounding box is stored as a rectangle in fractions of the map size, and its count of marked
 * pixels is stored as the area. The zone also holds its activity level, alpha, current
 * Active/InActive state and an inactive time clamped to 0–8 hours. The last-motion time is not
 * serialized.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using GUISDK;
using Localization;
using Strings = Localization.Strings;

namespace ActivityMonitoring.Common
{
    /// <summary>
    /// Зона 
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class MonitoringZone : ZoneBase
    {
        public const double LowActiveLevel = 0.1;
        public const double InactiveLevel = 0.03;
        public const double DefaultActiveLevel = 0.5;
        public const double DefaultAlpha = 0.001;
        public const double AreaKoef = 10.0;
        public const double AlphaMin = 0.0;
        public const double AlphaMax = 0.5;

        /// <summary>
        /// These are the bounds the InactiveTime setter clamps into.
        /// </summary>
        public static readonly TimeSpan MaxInactiveTime = new TimeSpan(8, 0, 0);
        public static readonly TimeSpan MinInactiveTime = new TimeSpan(0, 0, 0);
        public static readonly TimeSpan DefaultInactiveTime = new TimeSpan(0, 1, 0);

        private TimeSpan _timeSpan;
        private System.Windows.Rect _zoneRect;

        // ReSharper disable once InconsistentNaming
        public double ZoneArea;

        public double Activity;

        private ActivityMonitoring.Common.Activity _activityState;
        public double Alpha;
        /// <summary>
        /// This field is not serialized, so a deserialized zone holds the default DateTime.MinValue
        /// until InitZone or the setter changes it.
        /// </summary>
        [NonSerialized]
        // ReSharper disable once InconsistentNaming
        private DateTime _lastMotionTime;

        /// <summary>
        /// The default zone starts active, with the default level and alpha and a one-minute
        /// inactive time. The backing field is written directly, so the clamp is skipped.
        /// </summary>
        public MonitoringZone()
        {
            Name = Strings.Plugins.AbandonedObjectDetector.ZoneDefaultName + " 1";
            _timeSpan = DefaultInactiveTime;
            Activity = DefaultActiveLevel;
            _activityState = ActivityMonitoring.Common.Activity.Active;
            Alpha = DefaultAlpha;
        }

        [UsedImplicitly]
        public MonitoringZone(byte[,] map, string zoneName, TimeSpan nonActiveTime)
        :base(map)
        {
            Name = zoneName;
            // Assigning through the property clamps the value: 10 hours becomes 8 hours, and a
            // negative span becomes zero.
            InactiveTime = nonActiveTime;
            Activity = DefaultActiveLevel;
            _activityState = ActivityMonitoring.Common.Activity.Active;
            Alpha = DefaultAlpha;
        }

        public DateTime LastMotionTime { [UsedImplicitly] get { return _lastMotionTime;  } [UsedImplicitly] set { _lastMotionTime = value; } }

        public TimeSpan InactiveTime
        {
            get
            {
                return _timeSpan;
            }
            set
            {
                _timeSpan = SetVal(value, MinInactiveTime, MaxInactiveTime);
            }
        }

        public ActivityMonitoring.Common.Activity ActivityState
        {
            get { return _activityState; }
            set { _activityState = value; }
        }

        [NotNull]
        public System.Windows.Rect ZoneRect
        {
            get { return _zoneRect; }
            set { _zoneRect = value; }
        }

        public void InitZone(int width, int height)
        {
            // InitPixelMap must run first, because the envelope scan below reads pixelMap. The
            // last motion time is then reset on every init.
            InitPixelMap(width, height);
            double area;
            GetEnvelopeFrameAndArea(out _zoneRect, out area);
            ZoneArea = area;
            LastMotionTime = DateTime.MinValue;
        }

        /// <summary>
        /// Every pixel is scanned, with columns giving x and rows giving y. The minimums start at
        /// the map size and the maximums at 0, so the first marked pixel sets both.
        /// </summary>
        private void GetEnvelopeFrameAndArea(out System.Windows.Rect envelopeFrame, out double area)
        {
            var xMin = pixelMap.GetLength(1);
            var yMin = pixelMap.GetLength(0);
            var xMax = 0;
            var yMax = 0;
            area = 0;
            for (var row = 0; row < pixelMap.GetLength(0); row++)
            { 
                for (var col = 0; col < pixelMap.GetLength(1); col++)
                {
                    if (pixelMap[row, col] > 0)
                    {
                        if (xMin > col) 
                            xMin = col;
                        if (yMin > row) 
                            yMin = row;
                        if (xMax < col) 
                            xMax = col;
                        if (yMax < row) 
                            yMax = row;
                        area += 1;
                    }
                }
            }
            // If no pixel was marked, the minimums never moved from the map size, so they are
            // reset to 0 here.
            if (xMin == pixelMap.GetLength(1)) 
                xMin = 0;
            if (yMin == pixelMap.GetLength(0)) 
                yMin = 0;
            // The maximums are widened to the full size only when no pixel is marked.
            if (area == 0) 
                xMax = pixelMap.GetLength(1);
            if (area == 0) 
                yMax = pixelMap.GetLength(0); 
            // Each coordinate is divided by the map size. On a 10x10 map with pixels marked in
            // columns 2..5 and rows 3..4, the rect is x 0.2, y 0.3, width 0.3, height 0.1, and the
            // area is 8. An empty map gives (0, 0, 1, 1).
            envelopeFrame = new System.Windows.Rect((double)xMin / pixelMap.GetLength(1), (double)yMin / pixelMap.GetLength(0), (double)(xMax - xMin) / pixelMap.GetLength(1), (double)(yMax - yMin) / pixelMap.GetLength(0) );
        }

        [Pure]
        private static TimeSpan SetVal(TimeSpan proposalVal, TimeSpan minVal, TimeSpan maxVal)
        {
            if (proposalVal > maxVal) 
                return maxVal;
            return proposalVal < minVal ? minVal : proposalVal;
        }
    }
}
