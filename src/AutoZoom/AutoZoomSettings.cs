/*
 * Holds the auto-zoom parameters and clamps every property assignment through SetValue: the zoom
 * coefficient to 1.2–3, and object sizes to 0–1 with each maximum kept at least 1.2 times its
 * minimum. Each size setter reads the opposite field's current value, so the order of assignment
 * decides the result. The copy constructor falls back to DefaultSettings when the source is null
 * or its marker flag is false.
 */
using System;
using Gardalor;
using Localization;

namespace AutoZoom
{
    [GardalorSerializable]
    [Serializable]
    public class AutoZoomSettings
    {
        /// <summary>
        /// Set to true only by DefaultSettings and carried over by the copy constructor; an
        /// instance still holding false, as the private constructor leaves it, is treated as empty
        /// and replaced by defaults.
        /// </summary>
        private bool _notEmptySerialized;
        public const double MaxZoomCoefficient = 3;
        public const double MinZoomCoefficient = 1.2;

        /// <summary>
        /// Коэффициент зума.
        /// </summary>
        private double _zoomCoefficient;
        public double ZoomCoefficient
        {
            get => _zoomCoefficient;
            set { _zoomCoefficient = SetValue(value, MinZoomCoefficient, MaxZoomCoefficient); }
        }

        private const double MinSize = 0;
        private const double MaxSize = 1;
        private const double MinSizeMaxToMinRatio = 1.2;

        /// <summary>
        /// Минимальная ширина для увеличения.
        /// </summary>
        private double _minObjectWidth;
        public double MinObjectWidth
        {
            get => _minObjectWidth;
            set
            {
                // The upper bound is max divided by 1.2: with a maximum width of 1 the minimum can
                // reach about 0.833, while a maximum still at 0 forces the minimum to 0.
                var maxWidth = _maxObjectWidth / MinSizeMaxToMinRatio;
                _minObjectWidth = SetValue(value, MinSize, maxWidth);
            }
        }

        /// <summary>
        /// Минимальная высота для увеличения.
        /// </summary>
        private double _minObjectHeight;
        public double MinObjectHeight
        {
            get => _minObjectHeight;
            set
            {
                var maxHeight = _maxObjectHeight / MinSizeMaxToMinRatio;
                _minObjectHeight = SetValue(value, MinSize, maxHeight);
            }
        }

        /// <summary>
        /// Максимальная ширина для увеличения.
        /// </summary>
        private double _maxObjectWidth;
        public double MaxObjectWidth
        {
            get => _maxObjectWidth;
            set
            {
                // The lower bound is min times 1.2: with a minimum width of 0.05 the maximum
                // cannot drop below 0.06.
                var minWidth = _minObjectWidth * MinSizeMaxToMinRatio;
                _maxObjectWidth = SetValue(value, minWidth, MaxSize);
            }
        }

        /// <summary>
        /// Максимальная высота для увеличения.
        /// </summary>
        private double _maxObjectHeight;
        public double MaxObjectHeight
        {
            get => _maxObjectHeight;
            set
            {
                var minHeight = _minObjectHeight * MinSizeMaxToMinRatio;
                _maxObjectHeight = SetValue(value, minHeight, MaxSize);
            }
        }

        /// <summary>
        /// Желание клиента отобразить все объекты, если они даже не подходят под ограничения мин/макс.
        /// </summary>
        public bool MergeAllObjects;

        /// <summary>
        /// Clamps the proposed value into the range instead of rejecting it.
        /// </summary>
        private static double SetValue(double proposalVal, double minVal, double maxVal)
        {
            if (proposalVal > maxVal)
                return maxVal;
            if (proposalVal < minVal)
                return minVal;
            return proposalVal;
        }

        private AutoZoomSettings()
        {
        }

        public AutoZoomSettings(AutoZoomSettings oldSettings)
        {
            if (oldSettings == null || !oldSettings._notEmptySerialized)
                oldSettings = DefaultSettings();
            _notEmptySerialized = oldSettings._notEmptySerialized;
            ZoomCoefficient = oldSettings.ZoomCoefficient;
            // Fields start at zero here, so maximums are assigned before minimums: MaxObjectWidth
            // sees a lower bound of 0, then MinObjectWidth is capped at max/1.2. Assigning the
            // minimums first would clamp them all to 0.
            MaxObjectWidth = oldSettings.MaxObjectWidth;
            MaxObjectHeight = oldSettings.MaxObjectHeight;
            MinObjectWidth = oldSettings.MinObjectWidth;
            MinObjectHeight = oldSettings.MinObjectHeight;
            MergeAllObjects = oldSettings.MergeAllObjects;
        }

        public static AutoZoomSettings DefaultSettings()
        {
            // The backing fields are set directly, which skips the setters' clamping; these values
            // already obey the ratio rule, since 0.05 ≤ 1/1.2 and 1 ≥ 0.1 × 1.2.
            return new AutoZoomSettings
            {
                _notEmptySerialized = true,
                _zoomCoefficient = 2,
                _minObjectWidth = 0.05,
                _minObjectHeight = 0.1,
                _maxObjectWidth = 1,
                _maxObjectHeight = 1,
                MergeAllObjects = true
            };
        }
    }
}
