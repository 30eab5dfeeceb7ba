/*
 * Holds one channel's face-recognition settings as a read-only, serializable
 * IFaceRecognitionChannelSettings: size limits, detection zone, threshold, minimum trajectory
 * length, detector sensitivity preset, time between detections and a database id. The constructor
 * stores every value, and the properties only read them back. GetDefaultSettings builds a default
 * instance, and two static helpers turn the sensitivity and time presets into numbers. Fields
 * marked OptionalField can be missing from serialized data, and OnDeserialized repairs only the
 * database id.
 */
namespace FaceRecognition.Settings
{
    using System;
    using System.Runtime.Serialization;
    using System.Windows;
    using GUISDK;


    /// <summary>
    /// Настройки, действительные для каждого канала в отдельности.
    /// </summary>
    [Serializable, GardalorSerializable]
    public sealed class LightFaceChannelSettings : IFaceRecognitionChannelSettings
    {
        /// <summary>
        /// When this is missing from serialized data, it keeps the enum's zero value; nothing
        /// resets it after loading.
        /// </summary>
        [OptionalField]
        private readonly FaceDetectorSenstivity _faceDetectorSensitivity;

        [OptionalField]
        private readonly FaceTimePreset _timeBetweenDetections;

        private readonly int _minTrajLenForAnalyse;
        private readonly ZoneBase _zone;
        private readonly Rect _maxObjectSize;
        private readonly Rect _minObjectSize;
        private readonly float _unknownFaceThreshold;

        /// <summary>
        /// Not readonly, so that OnDeserialized can replace null with an empty string.
        /// </summary>
        [OptionalField]
        private string _dbId;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="LightFaceChannelSettings" />.
        /// </summary>
        public LightFaceChannelSettings(
            Rect minObjectSize,
            Rect maxObjectSize,
            ZoneBase zone,
            float unknownFaceThreshold,
            int minTrajLenForAnalyse,
            FaceDetectorSenstivity fDSenstivity,
            FaceTimePreset timeBetweenDetections,
            string dbId)
        {
            _minObjectSize = minObjectSize;
            _maxObjectSize = maxObjectSize;
            _zone = zone;
            _unknownFaceThreshold = unknownFaceThreshold;
            _minTrajLenForAnalyse = minTrajLenForAnalyse;
            _faceDetectorSensitivity = fDSenstivity;
            _timeBetweenDetections = timeBetweenDetections;
            _dbId = dbId;
        }

        /// <summary>
        /// Получить промежуток времени между попытками распознавания лиц для каждого трека.
        /// </summary>
        public FaceTimePreset TimeBetweenDetections => _timeBetweenDetections;

        /// <summary>
        /// Получить нижний порог размера блоба.
        /// </summary>
        public Rect MinObjectSize => _minObjectSize;

        /// <summary>
        /// Получить верхний порог размера блоба.
        /// </summary>
        public Rect MaxObjectSize => _maxObjectSize;

        /// <summary>
        /// Получить зону детектирования.
        /// </summary>
        public ZoneBase Zone => _zone;

        /// <summary>
        /// Получить пороговое значение.
        /// </summary>
        public float UnknownFaceThreshold => _unknownFaceThreshold;

        /// <summary>
        /// Получить минимальную длину траектории.
        /// </summary>
        public int MinTrajLenForAnalyse => _minTrajLenForAnalyse;

        /// <summary>
        /// Получить чувствительность детектора лиц.
        /// </summary>
        public FaceDetectorSenstivity FaceDetectorSenstivity => _faceDetectorSensitivity;

        /// <summary>
        /// These two values are fixed, not stored: covered faces always report true and rotated
        /// faces always report false, whatever was passed in.
        /// </summary>
        public bool RecognizeCoveredFaces => true;

        public bool RecognizeRotatedFaces => false;

        public string DbId => _dbId;

        /// <summary>
        /// Возвращает экземпляр класса <see cref="LightFaceChannelSettings" /> с настройками по умолчанию.
        /// </summary>
        public static LightFaceChannelSettings GetDefaultSettings()
        {
            var minSize = new Rect(0.1, 0.1, 0.1, 0.1);
            var maxSize = new Rect(0.3, 0.5, 0.5, 0.5);
            var zone = new ZoneBase();
            var timeBetweenDetections = FaceTimePreset.FiveSeconds;
            // An empty DbId, the same value OnDeserialized puts in place of null.
            var dbId = string.Empty;
            // Arguments follow the constructor order, so 80f is UnknownFaceThreshold, 2 is
            // MinTrajLenForAnalyse and Medium is the sensitivity.
            return new LightFaceChannelSettings(
                minSize,
                maxSize,
                zone,
                80f,
                2,
                FaceDetectorSenstivity.Medium,
                timeBetweenDetections,
                dbId);
        }

        /// <summary>
        /// Преобразовать в проценты.
        /// </summary>
        public static float FaceDetectorSensitivityValue(FaceDetectorSenstivity s)
        {
            // The values fall as sensitivity rises, from 0.98 at Minimum to 0.3 at Maximum, and
            // the default Medium gives 0.7. Any other value, such as an int cast to this enum with
            // no matching member, throws ArgumentException.
            switch (s)
            {
                case FaceDetectorSenstivity.Minimum:
                    return 0.98f;
                case FaceDetectorSenstivity.Low:
                    return 0.9f;
                case FaceDetectorSenstivity.Medium:
                    return 0.7f;
                case FaceDetectorSenstivity.High:
                    return 0.5f;
                case FaceDetectorSenstivity.Maximum:
                    return 0.3f;
                default:
                    throw new ArgumentException("Unknown face detector sensitivity value " + s);
            }
        }

        public static TimeSpan TimeBetweenDetectionsValue(FaceTimePreset s)
        {
            // The default FiveSeconds gives 5 seconds, Zero gives an empty TimeSpan, and OneMinute
            // gives 60 seconds. An undefined preset throws ArgumentException.
            switch (s)
            {
                case FaceTimePreset.Zero:
                    return TimeSpan.FromSeconds(0);
                case FaceTimePreset.FiveSeconds:
                    return TimeSpan.FromSeconds(5);
                case FaceTimePreset.ThirtySeconds:
                    return TimeSpan.FromSeconds(30);
                case FaceTimePreset.OneMinute:
                    return TimeSpan.FromSeconds(60);
                default:
                    throw new ArgumentException("Unknown time preset value " + s);
            }
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // A null here means the data had no _dbId. After deserialization DbId therefore never
            // returns null, although the constructor can still store a null.
            if (_dbId == null)
                _dbId = string.Empty;
        }
    }
}
