/*
 * Per-zone settings for the older detector: mode, warning and alarm times, and minimum and maximum
 * object width and height as fractions. Each property setter clamps its value between bounds, and
 * some of those bounds are other settings, so the order in which related values are set changes
 * the outcome. DefaultSettings and the copy constructor write the fields directly and skip this
 * clamping.
 */
namespace AbandonedObjectDetection
{
    using System;

    [Serializable]
    [GardalorSerializable]
    internal class ZoneAnalystSettings
    {
        /// <summary>
        /// This is the lower bound for both minimum ratios, and MaxObjectKoef below is the upper
        /// bound for both maximum ratios.
        /// </summary>
        public const double MinObjectKoef = 0.03d;

        public const double MaxObjectKoef = 0.9;

        /// <summary>
        /// These two are public fields, not constants, and they bound AlarmTime and WarningTime.
        /// The copy constructor does not copy them, so every instance starts with 1 minute and 2
        /// hours.
        /// </summary>
        public TimeSpan MaxDetectionTime = new TimeSpan(2, 0, 0);

        public TimeSpan MinDetectionTime = new TimeSpan(0, 1, 0);

        private TimeSpan _alarmTime;

        private double _maxObjectHeightKoef;

        private double _maxObjectWidthKoef;

        private double _minObjectHeightKoef;

        private double _minObjectWidthKoef;

        private TimeSpan _warningTime;

        private ZoneAnalystMode _zoneAnalystMode;

        private ZoneAnalystSettings()
        {
        }

        internal ZoneAnalystSettings(ZoneAnalystSettings oldSettings)
        {
            if (oldSettings == null)
            {
                oldSettings = DefaultSettings();
            }

            _zoneAnalystMode = oldSettings._zoneAnalystMode;
            // Rebuilding from Hours, Minutes and Seconds drops days and fractions of a second. For
            // example, 1 day 2 hours 30.5 seconds becomes 2 hours 30 seconds.
            _warningTime = new TimeSpan(oldSettings._warningTime.Hours, oldSettings._warningTime.Minutes, oldSettings._warningTime.Seconds);
            _alarmTime = new TimeSpan(oldSettings._alarmTime.Hours, oldSettings._alarmTime.Minutes, oldSettings._alarmTime.Seconds);
            _minObjectWidthKoef = oldSettings._minObjectWidthKoef;
            _minObjectHeightKoef = oldSettings._minObjectHeightKoef;
            _maxObjectWidthKoef = oldSettings._maxObjectWidthKoef;
            _maxObjectHeightKoef = oldSettings._maxObjectHeightKoef;
        }

        internal TimeSpan AlarmTime
        {
            get
            {
                return _alarmTime;
            }
            set
            {
                // In WithWarning mode the lower bound is the warning time; otherwise it is 1
                // minute. In OnlyAlert mode, 30 seconds becomes 1 minute and 3 hours becomes 2
                // hours.
                _alarmTime = SetValue(value, _zoneAnalystMode == ZoneAnalystMode.WithWarning ? _warningTime : MinDetectionTime, MaxDetectionTime);
            }
        }

        internal TimeSpan WarningTime
        {
            get
            {
                return _warningTime;
            }
            set
            {
                // The upper bound is the current alarm time, so with the default alarm of 1:30 a
                // warning of 5 minutes becomes 1:30.
                _warningTime = SetValue(value, MinDetectionTime, _alarmTime);
            }
        }

        internal double MinObjectWidthKoef
        {
            get
            {
                return _minObjectWidthKoef;
            }
            set
            {
                // The value is bounded by 0.03 and the current maximum width. With the defaults,
                // 0.01 becomes 0.03 and 0.7 becomes 0.6. To raise both minimum and maximum above
                // the current maximum, set the maximum first.
                _minObjectWidthKoef = SetValue(value, MinObjectKoef, _maxObjectWidthKoef);
            }
        }

        internal double MinObjectHeightKoef
        {
            get
            {
                return _minObjectHeightKoef;
            }
            set
            {
                _minObjectHeightKoef = SetValue(value, MinObjectKoef, _maxObjectHeightKoef);
            }
        }

        internal double MaxObjectWidthKoef
        {
            get
            {
                return _maxObjectWidthKoef;
            }
            set
            {
                // The lower bound is the current minimum width, so a maximum below it is raised to
                // that minimum.
                _maxObjectWidthKoef = SetValue(value, _minObjectWidthKoef, MaxObjectKoef);
            }
        }

        internal double MaxObjectHeightKoef
        {
            get
            {
                return _maxObjectHeightKoef;
            }
            set
            {
                _maxObjectHeightKoef = SetValue(value, _minObjectHeightKoef, MaxObjectKoef);
            }
        }

        /// <summary>
        /// The maximum is tested first. If minVal exceeds maxVal, values above maxVal give maxVal
        /// and all other values give minVal.
        /// </summary>
        private static TimeSpan SetValue(TimeSpan proposalVal, TimeSpan minVal, TimeSpan maxVal)
        {
            if (proposalVal > maxVal)
            {
                return maxVal;
            }

            return proposalVal < minVal ? minVal : proposalVal;
        }       
        
        private static double SetValue(double proposalVal, double minVal, double maxVal)
        {
            if (proposalVal > maxVal)
            {
                return maxVal;
            }

            return proposalVal < minVal ? minVal : proposalVal;
        }
        /// <summary>
        /// The fields are written directly, so the defaults bypass the clamps: OnlyAlert mode, a 1
        /// minute warning, a 1:30 alarm, a 0.04 × 0.05 minimum and a 0.6 × 0.6 maximum.
        /// </summary>
        internal static ZoneAnalystSettings DefaultSettings()
        {
            return new ZoneAnalystSettings
                       {
                           _zoneAnalystMode = ZoneAnalystMode.OnlyAlert, 
                           _warningTime = new TimeSpan(0, 1, 0), 
                           _alarmTime = new TimeSpan(0, 1, 30), 
                           _minObjectWidthKoef = 0.04d, 
                           _minObjectHeightKoef = 0.05d, 
                           _maxObjectWidthKoef = 0.6d, 
                           _maxObjectHeightKoef = 0.6d
                       };
        }
    }

    /// <summary>
    /// OnlyAlert is the first member, so it is the default value, and AlarmTime's lower bound then
    /// does not depend on the warning time.
    /// </summary>
    internal enum ZoneAnalystMode
    {
        OnlyAlert, 

        WithWarning
    }
}
