/*
 * Holds the detector settings: scene quality, sensitivity, performance mode, alarm time, minimum
 * and maximum object size, and an optional zone. Each object size is stored both as a rectangle
 * and as a linear size, the square root of that rectangle's area. The rectangle setters recompute
 * the linear size, so the two stay in step. ConvertFromOldSettings starts from the defaults and
 * overwrites the alarm time, zone and sizes from the first zone of an older AnalystSettings.
 */
namespace AbandonedObject.Common
{
    using System;
    using System.Windows;

    using AbandonedObjectDetection;

    using GUISDK;

    [Serializable]
    [GardalorSerializable]
    public class AbandonedObjectSettings
    {
        private SceneQuality _sceneQuality;
        private DetectionSensitivity _sensitivity;
        private PerfMode _perfMode;
        private TimeSpan _alarmTime;
        private double _minSize;
        private double _maxSize;
        private Rect _minSizeRect;
        private Rect _maxSizeRect;
        private ZoneBase _zone;


        public SceneQuality SceneQuality { get { return _sceneQuality; } set { _sceneQuality = value; } }
        public DetectionSensitivity Sensitivity { get { return _sensitivity; } set { _sensitivity = value; } }
        public PerfMode PerfMode { get { return _perfMode; } set { _perfMode = value; } }
        public TimeSpan AlarmTime { get { return _alarmTime; } set { _alarmTime = value; } }
        /// <summary>
        /// Writing seconds replaces the whole TimeSpan. The default of 60 seconds reads back here
        /// as 60.0.
        /// </summary>
        public double AlarmTimeSec { get { return _alarmTime.TotalSeconds; } set { _alarmTime = TimeSpan.FromSeconds(value); } }
        public double MinObjectSize { get { return _minSize; } } // относительные линейные размеры
        public double MaxObjectSize { get { return _maxSize; } } // относительные линейные размеры
        public double MinObjectSizePercent { get { return _minSize*100.0; }} // в процентах
        public double MaxObjectSizePercent { get { return _maxSize * 100.0; } }
        /// <summary>
        /// MinObjectSize has no setter of its own, so only assigning this rectangle changes it.
        /// Only width and height count, not X or Y: the default 0.05 × 0.05 rectangle gives 0.05,
        /// shown as 5 percent.
        /// </summary>
        public Rect MinObjectSizeRect
        {
            get { return _minSizeRect; }
            set
            {
                _minSizeRect = value;
                _minSize = Math.Sqrt(_minSizeRect.Width*_minSizeRect.Height); //пересчитываем
            }
        }
        /// <summary>
        /// The default 0.5 × 0.5 rectangle gives a size of 0.5, or 50 percent.
        /// </summary>
        public Rect MaxObjectSizeRect
        {
            get { return _maxSizeRect; }
            set
            {
                _maxSizeRect = value;
                _maxSize = Math.Sqrt(_maxSizeRect.Width * _maxSizeRect.Height); //пересчитываем
            }
        }
        public ZoneBase Zone
        {
            get { return _zone; }
            set { _zone = value; }
        }


        public AbandonedObjectSettings()
        {
            _zone = null; // в обычном состоянии - пустая
        }

        public AbandonedObjectSettings(AbandonedObjectSettings from)
        {
            // это для того что бы первонначально описанные объекты создавались правильно
            SceneQuality = from.SceneQuality;
            Sensitivity = from.Sensitivity;
            PerfMode = from.PerfMode;
            AlarmTime = from.AlarmTime;
            // Copying through the setters rather than the fields recomputes both linear sizes from
            // the copied rectangles.
            MinObjectSizeRect = from.MinObjectSizeRect;
            MaxObjectSizeRect = from.MaxObjectSizeRect;

            // A new ZoneBase is built from the source zone's Map, Name and Id, so the copy does
            // not share the zone object with the source. The from argument must not be null.
            _zone = from.Zone == null ? null : new ZoneBase(from.Zone.Map) { Name = from.Zone.Name, Id = from.Zone.Id };
            
        }


        // конвертировать из старых настроек - зона, время ожидания и размеры объектов
        internal static AbandonedObjectSettings ConvertFromOldSettings(AnalystSettings from)
        {
            // Scene quality, sensitivity and performance mode keep their defaults. Only the values
            // set below come from the old settings.
            var aos = DefaultSettings();
            // Only the first zone is read, and any later zones are dropped. An empty collection
            // throws ArgumentOutOfRangeException.
            aos.AlarmTime = from.ZonesWithSettings[0].ZoneSettings.AlarmTime;
            // Unlike the copy constructor, this keeps a reference to the old zone's ZoneBase
            // instead of building a new one.
            aos._zone = from.ZonesWithSettings[0].Base;
            // The old width and height ratios become a rectangle at the origin. With the old
            // defaults of 0.04 and 0.05, the minimum size becomes √0.002 ≈ 0.045.
            aos.MinObjectSizeRect = new Rect(0,0, from.ZonesWithSettings[0].ZoneSettings.MinObjectWidthKoef, from.ZonesWithSettings[0].ZoneSettings.MinObjectHeightKoef);
            aos.MaxObjectSizeRect = new Rect(0,0, from.ZonesWithSettings[0].ZoneSettings.MaxObjectWidthKoef, from.ZonesWithSettings[0].ZoneSettings.MaxObjectHeightKoef);
            return aos;
        }

        public static AbandonedObjectSettings DefaultSettings()
        {
            // Zone is left null.
            return new AbandonedObjectSettings
                       {
                           SceneQuality = SceneQuality.Medium,
                           Sensitivity = DetectionSensitivity.Medium,
                           PerfMode = PerfMode.HighReliability,
                           AlarmTime = TimeSpan.FromSeconds(60.0),
                           MinObjectSizeRect = new Rect(0.1, 0.1, 0.05, 0.05),
                           MaxObjectSizeRect = new Rect(0.3, 0.3, 0.5, 0.5)
                       };
        }
    }
}
