/*
 * Holds per-zone detector settings and the plugin-wide settings that group zones.
 * ZoneAnalystSettings clamps every value in its property setters. The warning and alarm times are
 * bounded by each other and by MinDetectionTime and MaxDetectionTime, and each minimum object size
 * is bounded by its maximum, so the order of assignments changes the result. AnalystSettings
 * carries the scene type and an observable list of AodZone entries. Outside code builds both
 * classes from DefaultSettings or by copying an existing instance, and a null source in either
 * copy constructor falls back to the defaults.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace AbandonedObjectDetection
{
    [Serializable]
    public class ZoneAnalystSettings
    {
        private ZoneAnalystMode _zoneAnalystMode;
        private TimeSpan _warningTime;
        private TimeSpan _alarmTime;
        private double _minObjectWidthKoef;
        private double _minObjectHeightKoef;
        private double _maxObjectWidthKoef;
        private double _maxObjectHeightKoef;

        /// <summary>
        /// These are instance fields, not constants. A new or copied instance starts at one minute
        /// and two hours, and as fields of a serializable class they are written and read with the
        /// object.
        /// </summary>
        public TimeSpan MinDetectionTime = new TimeSpan(0, 1, 0);
        public TimeSpan MaxDetectionTime = new TimeSpan(2, 0, 0);

        /// <summary>
        /// Outer limits for the size coefficients: through the setters a minimum never goes below
        /// 0.03 and a maximum never above 0.9.
        /// </summary>
        public const double MinObjectKoef = 0.03;
        public const double MaxObjectKoef = 0.9;

        /// <summary>
        /// Режим детектора: с тревогой и предупреждением или только с тревогой.
        /// </summary>
        public ZoneAnalystMode ZoneAnalystMode
        {
            get { return _zoneAnalystMode; }
            // Changing the mode does not re-clamp AlarmTime. It only changes the lower bound used
            // the next time AlarmTime is assigned.
            set
            {
                _zoneAnalystMode = value;
            }
        }

        /// <summary>
        /// Время после которого выдается тревога оставленного объекта
        /// </summary>
        public TimeSpan AlarmTime
        {
            get { return _alarmTime; }
            set
            {
                // In WithWarning mode the alarm can't be earlier than the current warning time;
                // otherwise only MinDetectionTime applies, and the upper limit is always
                // MaxDetectionTime. Example: with warning 1:00 in WithWarning mode, assigning 0:30
                // stores 1:00 and assigning 3:00 stores 2:00:00.
                _alarmTime = SetValue(value, ZoneAnalystMode == ZoneAnalystMode.WithWarning ? _warningTime : MinDetectionTime, MaxDetectionTime);
            }
        }
        /// <summary>
        /// Время после которого выдается предупреждение об оставленном объекте
        /// </summary>
        public TimeSpan WarningTime
        {
            get { return _warningTime; }
            set
            {
                // The warning is capped by the alarm time already stored, so to raise both, assign
                // AlarmTime first. With alarm 1:30, setting WarningTime to 2:00 stores 1:30.
                _warningTime = SetValue(value, MinDetectionTime, _alarmTime);
            }
        }

        /// <summary>
        /// Clamps to the range from minVal to maxVal. The upper bound is tested first, so if minVal
        /// exceeds maxVal the result is maxVal.
        /// </summary>
        private static TimeSpan SetValue(TimeSpan proposalVal, TimeSpan minVal, TimeSpan maxVal)
        {
            if (proposalVal > maxVal)
            {
                return maxVal;
            }
            if (proposalVal < minVal)
            {
                return minVal;
            }
            return proposalVal;
        }

        /// <summary>
        /// Минимальная ширина детектируемого объекта в процентах от ширины изображения
        /// </summary>
        public double MinObjectWidthKoef
        {
            get { return _minObjectWidthKoef; }
            set
            {
                // Bounded between 0.03 and the current maximum width. With a maximum of 0.6,
                // assigning 0.01 stores 0.03 and assigning 0.7 stores 0.6.
                _minObjectWidthKoef = SetValue(value, MinObjectKoef, _maxObjectWidthKoef);
            }
        }
        /// <summary>
        /// Минимальная высота детектируемого объекта в процентах от высоты изображения
        /// </summary>
        public double MinObjectHeightKoef
        {
            get { return _minObjectHeightKoef; }
            set
            {
                _minObjectHeightKoef = SetValue(value, MinObjectKoef, _maxObjectHeightKoef);
            }
        }
        /// <summary>
        /// Максимальная ширина детектируемого объекта в процентах от ширины изображения
        /// </summary>
        public double MaxObjectWidthKoef
        {
            get { return _maxObjectWidthKoef; }
            set
            {
                // Bounded below by the current minimum width and above by 0.9, so lowering the
                // maximum under the minimum stores the minimum instead.
                _maxObjectWidthKoef = SetValue(value, _minObjectWidthKoef, MaxObjectKoef);
            }
        }

        /// <summary>
        /// Максимальная высота детектируемого объекта в процентах от высоты изображения
        /// </summary>
        public double MaxObjectHeightKoef
        {
            get { return _maxObjectHeightKoef; }
            set
            {
                _maxObjectHeightKoef = SetValue(value, _minObjectHeightKoef, MaxObjectKoef);
            }
        }

        /// <summary>
        /// Same clamping as the TimeSpan overload, with the upper bound checked first.
        /// </summary>
        private static double SetValue(double proposalVal, double minVal, double maxVal)
        {
            if (proposalVal > maxVal)
            {
                return maxVal;
            }
            if (proposalVal < minVal)
            {
                return minVal;
            }
            return proposalVal;
        }

        /// <summary>
        /// Leaves every field at its type default. DefaultSettings uses it and then fills the
        /// private fields directly, which skips the setter clamping.
        /// </summary>
        private ZoneAnalystSettings() { }
        /// <summary>
        /// Copies fields directly rather than through the setters, so values are taken without
        /// re-clamping. MinDetectionTime and MaxDetectionTime are not copied and start at their
        /// initializer values.
        /// </summary>
        public ZoneAnalystSettings(ZoneAnalystSettings oldSettings)
        {
            if (oldSettings == null)
            {
                oldSettings = DefaultSettings();
            }
            _zoneAnalystMode = oldSettings._zoneAnalystMode;
            // Only the Hours, Minutes and Seconds components are carried over, so fractions of a
            // second and any whole days are dropped: 1:30.500 becomes 1:30.
            _warningTime = new TimeSpan(oldSettings._warningTime.Hours, oldSettings._warningTime.Minutes, oldSettings._warningTime.Seconds);
            _alarmTime = new TimeSpan(oldSettings._alarmTime.Hours, oldSettings._alarmTime.Minutes, oldSettings._alarmTime.Seconds);
            _minObjectWidthKoef = oldSettings._minObjectWidthKoef;
            _minObjectHeightKoef = oldSettings._minObjectHeightKoef;
            _maxObjectWidthKoef = oldSettings._maxObjectWidthKoef;
            _maxObjectHeightKoef = oldSettings._maxObjectHeightKoef;
        }

        /// <summary>
        /// Defaults are alarm-only mode, warning at 1:00, alarm at 1:30, minimum size coefficients
        /// 0.04 wide and 0.05 high, and 0.6 maximum for both.
        /// </summary>
        public static ZoneAnalystSettings DefaultSettings() =>
            new ZoneAnalystSettings
            {
                _zoneAnalystMode = ZoneAnalystMode.OnlyAlert,
                _warningTime = new TimeSpan(0, 1, 0),
                _alarmTime = new TimeSpan(0, 1, 30),
                _minObjectWidthKoef = 0.04,
                _minObjectHeightKoef = 0.05,
                _maxObjectWidthKoef = 0.6,
                _maxObjectHeightKoef = 0.6,
            };
    }
    [Serializable]
    public class AnalystSettings
    {

        /// <summary>
        /// An older stream without this field leaves it at 0, which is SceneType.Indoor.
        /// </summary>
        [OptionalField]
        private SceneType _sceneType;
              
        private ObservableCollection<AodZone> _zonesWithSettings;
        
        public SceneType SceneType
        {
            get { return _sceneType; }
            set
            {
                _sceneType = value;
            }
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            if(SceneType==SceneType.Indoor)
            {
                _sceneType = SceneType.Indoor;
            }
        }

        public ObservableCollection<AodZone> ZonesWithSettings
        {
            get { return _zonesWithSettings; }
            set
            {
                _zonesWithSettings = value;
            }
        }

        private AnalystSettings() { }
        /// <summary>
        /// The new collection holds the same AodZone references as the source. Changing a zone's
        /// settings through the copy also changes the original, but adding or removing zones does
        /// not. A source whose collection is null makes the ObservableCollection constructor throw.
        /// </summary>
        public AnalystSettings(AnalystSettings oldSettings)
        {
            if (oldSettings == null)
            {
                oldSettings = DefaultSettings();
            }
            _zonesWithSettings = new ObservableCollection<AodZone>(oldSettings._zonesWithSettings);
            _sceneType = oldSettings.SceneType;
        }

        /// <summary>
        /// An indoor scene with a single zone built from the default zone settings under the
        /// default zone name.
        /// </summary>
        public static AnalystSettings DefaultSettings() =>
            new AnalystSettings
            {                
                _sceneType = SceneType.Indoor,
                _zonesWithSettings = new ObservableCollection<AodZone>()
                {
                    new AodZone(ZoneAnalystSettings.DefaultSettings())
                }
            };
    }
    
    public enum SceneType
    {
        [Description("Plugins.AbandonedObjectDetector.IndoorSceneType")]
        Indoor = 0,
        [Description("Plugins.AbandonedObjectDetector.OutdoorSceneType")]
        Outdoor = 1
    }

    /// <summary>
    /// With WithWarning, AlarmTime's lower bound becomes the warning time; with OnlyAlert it is
    /// MinDetectionTime.
    /// </summary>
    public enum ZoneAnalystMode
    {
        OnlyAlert = 0,
        WithWarning = 1
    }   
}
