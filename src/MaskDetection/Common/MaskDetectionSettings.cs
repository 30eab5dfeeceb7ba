namespace MaskDetection.Common
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    using Gardalor;
    using Gardalor.RealTimeFrameProviding;

    using GUISDK;

    /// <summary>
    /// Чувствительность детектора лиц
    /// </summary>
    public enum FaceDetectorSenstivity
    {
        /// <summary>
        /// The order runs from the least to the most sensitive. The threshold methods below map
        /// each member to a value, so a new member needs a case in both of them.
        /// </summary>
        [Description("Plugins.QueueCounter.GUI.SensitivityMin")] Minimum,
        [Description("Plugins.QueueCounter.GUI.SensitivityLow")] Low,
        [Description("Plugins.QueueCounter.GUI.SensitivityMed")] Medium,
        [Description("Plugins.QueueCounter.GUI.SensitivityHigh")] High,
        [Description("Plugins.QueueCounter.GUI.SensitivityMax")] Maximum
    }

    /// <summary>Контейнер настроек плагина детекции в масках</summary>
    [Serializable]
    [GardalorSerializable]
    public sealed class MaskDetectionSettings
    {
        /// <summary>Чувствительность детектора лиц</summary>
        private readonly FaceDetectorSenstivity _faceDetectorSensitivity;

        /// <summary>Минимальные размеры объекта детекции, в процентах относительно типоразмера кадра</summary>
        private readonly Rect _minObjSize;

        /// <summary>Максимальные размеры объекта детекции, в процентах относительно типоразмера кадра</summary>
        private readonly Rect _maxObjSize;

        /// <summary>Зона поиска</summary>
        private readonly ZoneBase _zone;

        /// <summary>Создает новый экземпляр настроек плагина</summary>
        /// <param name="faceDetectorSensitivity">Чувствительность детектора лиц</param>
        /// <param name="minObjectSize">Минимальные размеры объекта детекции</param>
        /// <param name="maxObjectSize">Максимальные размеры объекта детекции</param>
        /// <param name="zone">Зона поиска</param>
        public MaskDetectionSettings(
            FaceDetectorSenstivity faceDetectorSensitivity,
            Rect minObjectSize,
            Rect maxObjectSize,
            ZoneBase zone)
        {
            // Sizes are fractions of the frame in the range 0 to 1, not pixels. For example, a
            // width of 0.05 on a 1920-pixel frame is 96 pixels.
            _faceDetectorSensitivity = faceDetectorSensitivity;
            _minObjSize = minObjectSize;
            _maxObjSize = maxObjectSize;
            _zone = zone;
        }

        /// <summary>Конструктор копирования</summary>
        /// <param name="from">Откуда копировать</param>
        public MaskDetectionSettings(MaskDetectionSettings from)
        {
            // Rect is a struct, so both size rectangles are copied by value. The zone is assigned
            // straight from the source object.
            _faceDetectorSensitivity = from.FaceDetectorSensitivity;
            _minObjSize = from.MinObjectSize;
            _maxObjSize = from.MaxObjectSize;
            _zone = from.Zone;
        }

        public FaceDetectorSenstivity FaceDetectorSensitivity => _faceDetectorSensitivity;

        /// <summary>Минимальные размеры объекта детекции</summary>
        /// <remarks>Задается в процентах относительно кадра. Допустимые значения:(0-1)</remarks>
        public Rect MinObjectSize => _minObjSize;

        /// <summary>Максимальные размеры объекта детекции</summary>
        /// <remarks>Задается в процентах относительно кадра. Допустимые значения:(0-1)</remarks>
        public Rect MaxObjectSize => _maxObjSize;

        /// <summary>Зона поиска</summary>
        public ZoneBase Zone => _zone;

        /// <summary>Значения настроек по умолчанию</summary>
        /// <returns>Значения настроек по умолчанию</returns>
        public static MaskDetectionSettings GetDefaultSettings()
        {
            // Smallest face: 0.05 × 0.05 of the frame, placed at 0.05, 0.05. Only the size part is
            // meaningful as a limit.
            var minP = new Rect(0.05, 0.05, 0.05, 0.05);
            // Largest face: 0.75 × 0.75 of the frame. At 1080 pixels of height, that is 810
            // pixels.
            var maxP = new Rect(0.2, 0.2, 0.75, 0.75);
            const FaceDetectorSenstivity sensitivity = FaceDetectorSenstivity.Medium;
            // A new ZoneBase is used as the default search area.
            var zone = new ZoneBase();

            return new MaskDetectionSettings(sensitivity, minP, maxP, zone);
        }

        /// <summary>
        /// A higher sensitivity gives a lower confidence threshold, so more faces are accepted.
        /// Medium gives 0.8, and Maximum drops to 0.5.
        /// </summary>
        public static float FaceDetectorSensitivityValue(FaceDetectorSenstivity s)
        {
            switch (s)
            {
                case FaceDetectorSenstivity.Minimum:
                    return 0.98f;
                case FaceDetectorSenstivity.Low:
                    return 0.9f;
                case FaceDetectorSenstivity.Medium:
                    return 0.8f;
                case FaceDetectorSenstivity.High:
                    return 0.7f;
                case FaceDetectorSenstivity.Maximum:
                    return 0.5f;
                // A value cast from an integer outside the enum lands here and throws, instead of
                // falling back to a default.
                default:
                    throw new ArgumentException($"Unknown face detector sensitivity value {s}");

            }
        }

        /// <summary>
        /// This is a second threshold, kept separate from the detector one above. For Medium it is
        /// 0.75, against 0.8 for the detector. The two tables must be kept in step when a level is
        /// added.
        /// </summary>
        public static float FaceExtractorInternalSensitivityValue(FaceDetectorSenstivity s)
        {
            switch (s)
            {
                case FaceDetectorSenstivity.Minimum:
                    return 0.9f;
                case FaceDetectorSenstivity.Low:
                    return 0.8f;
                case FaceDetectorSenstivity.Medium:
                    return 0.75f;
                case FaceDetectorSenstivity.High:
                    return 0.7f;
                case FaceDetectorSenstivity.Maximum:
                    return 0.65f;
                default:
                    throw new ArgumentException($"Unknown face detector sensitivity value {s}");

            }
        }
    }
}
