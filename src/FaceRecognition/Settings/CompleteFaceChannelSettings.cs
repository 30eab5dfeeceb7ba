/*
 * Immutable, serializable face-recognition settings for a channel. They hold detection size limits
 * as Rects, a zone, the unknown-face threshold, a minimum trajectory length, sensitivity and time
 * presets, a database id and the covered and rotated-face flags. Instances come from the full
 * constructor, GetDefaultSettings or ConvertFromLightSettings. Static helpers map the sensitivity
 * and time presets to the numbers used when the settings are applied. The three [OptionalField]
 * fields may be absent from serialized data. OnDeserialized then fills them with the same defaults
 * GetDefaultSettings uses.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using Gardalor;
using GUISDK;

namespace FaceRecognition.Settings
{
    [Serializable, GardalorSerializable()]
    public sealed class CompleteFaceChannelSettings : IFaceRecognitionChannelSettings
    {
        private readonly FaceDetectorSenstivity _faceDetectorSensitivity;
        private readonly FaceTimePreset _timeBetweenDetections;
        private readonly int _minTrajLenForAnalyse;
        private readonly ZoneBase _zone;
        private readonly Rect _maxObjectSize;
        private readonly Rect _minObjectSize;
        private readonly float _unknownFaceThreshold;

        /// <summary>
        /// OptionalField lets deserialization succeed when the data has no value for this field.
        /// The field then stays null until OnDeserialized runs.
        /// </summary>
        [OptionalField]
        private string _dbId;
        /// <summary>
        /// Nullable so a missing value can be told apart from an explicit false.
        /// </summary>
        [OptionalField]
        private bool? _recognizeCoveredFaces;
        [OptionalField]
        private bool? _recognizeRotatedFaces;

        /// <summary>
        /// Stores every argument as given, without range checks;
        /// CompleteFaceRecognitionSettingsValidator checks DbId and the threshold separately.
        /// </summary>
        public CompleteFaceChannelSettings(Rect minObjectSize, Rect maxObjectSize, ZoneBase zone, float unknownFaceThreshold, int minTrajLenForAnalyse, FaceDetectorSenstivity fDSenstivity, FaceTimePreset timeBetweenDetections, string dbId, bool recognizeCoveredFaces, bool recognizeRotatedFaces)
        {
            _minObjectSize = minObjectSize;
            _maxObjectSize = maxObjectSize;
            _zone = zone;
            _unknownFaceThreshold = unknownFaceThreshold;
            _minTrajLenForAnalyse = minTrajLenForAnalyse;
            _faceDetectorSensitivity = fDSenstivity;
            _timeBetweenDetections = timeBetweenDetections;
            _dbId = dbId;
            _recognizeCoveredFaces = recognizeCoveredFaces;
            _recognizeRotatedFaces = recognizeRotatedFaces;
        }

        public FaceTimePreset TimeBetweenDetections { get { return _timeBetweenDetections; } }
        public Rect MinObjectSize { get { return _minObjectSize; } }
        public Rect MaxObjectSize { get { return _maxObjectSize; } }
        public ZoneBase Zone { get { return _zone;} }
        public float UnknownFaceThreshold { get { return _unknownFaceThreshold; } }
        public int MinTrajLenForAnalyse { get { return _minTrajLenForAnalyse; } }
        public FaceDetectorSenstivity FaceDetectorSenstivity { get { return _faceDetectorSensitivity; } }
        public string DbId { get { return _dbId; } }
        /// <summary>
        /// Null reads as true, matching the OnDeserialized default, so the property is already
        /// correct before that callback runs.
        /// </summary>
        public bool RecognizeCoveredFaces { get { return _recognizeCoveredFaces == true || _recognizeCoveredFaces == null; } }
        /// <summary>
        /// Only an explicit true enables this; null reads as false.
        /// </summary>
        public bool RecognizeRotatedFaces { get { return _recognizeRotatedFaces == true; } }

        /// <summary>
        /// Rect arguments are (x, y, width, height), so the minimum box is 0.06 by 0.06 and the
        /// maximum is 0.5 by 0.5. The threshold of 85 sits inside the validator's 60 to 99 range, a
        /// different scale from the 0.9 that ChannelSettings uses.
        /// </summary>
        public static CompleteFaceChannelSettings GetDefaultSettings()
        {
            var minObjectSize = new Rect(0.1, 0.1, 0.06, 0.06);
            var maxObjectSize = new Rect(0.3, 0.3, 0.5, 0.5);
            const int unknownFaceThreshold = 85;
            const int minTrajLenForAnalyse = 1;
            var zone = new ZoneBase();
            var fDSenstivity = FaceDetectorSenstivity.Medium;
            var timeBetweenDetections = FaceTimePreset.FiveSeconds;
            var dbId = string.Empty;
            const bool recognizeCoveredFaces = true;
            const bool recognizeRotatedFaces = false;

            return new CompleteFaceChannelSettings(minObjectSize, maxObjectSize, zone, unknownFaceThreshold, minTrajLenForAnalyse, fDSenstivity, timeBetweenDetections, dbId, recognizeCoveredFaces, recognizeRotatedFaces);
        }

        /// <summary>
        /// Copies the eight shared values from the light settings. The covered and rotated-face
        /// flags are not read from the source; they are fixed to true and false.
        /// </summary>
        public static CompleteFaceChannelSettings ConvertFromLightSettings(LightFaceChannelSettings lightSettings)
        {
            var minObjectSize = lightSettings.MinObjectSize;
            var maxObjectSize = lightSettings.MaxObjectSize;
            var unknownFaceThreshold = lightSettings.UnknownFaceThreshold;
            var minTrajLenForAnalyse = lightSettings.MinTrajLenForAnalyse;
            var zone = lightSettings.Zone;
            var fDSenstivity = lightSettings.FaceDetectorSenstivity;
            var timeBetweenDetections = lightSettings.TimeBetweenDetections;
            var dbId = lightSettings.DbId;
            const bool recognizeCoveredFaces = true;
            const bool recognizeRotatedFaces = false;

            return new CompleteFaceChannelSettings(minObjectSize, maxObjectSize, zone, unknownFaceThreshold, minTrajLenForAnalyse, fDSenstivity, timeBetweenDetections, dbId, recognizeCoveredFaces, recognizeRotatedFaces);
        }

        /// <summary>
        /// Higher sensitivity gives a lower value, from 0.98 at Minimum down to 0.5 at Maximum. Any
        /// value outside the five listed cases throws ArgumentException.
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
            }
            throw new ArgumentException("Unknown face detector sensitivity value " + s);
        }

        /// <summary>
        /// Same ordering on a separate scale, from 0.7 at Minimum down to 0.3 at Maximum in steps
        /// of 0.1.
        /// </summary>
        public static float FaceExtractorInternalSensitivityValue(FaceDetectorSenstivity s)
        {
            switch (s)
            {
                case FaceDetectorSenstivity.Minimum:
                    return 0.7f;
                case FaceDetectorSenstivity.Low:
                    return 0.6f;
                case FaceDetectorSenstivity.Medium:
                    return 0.5f;
                case FaceDetectorSenstivity.High:
                    return 0.4f;
                case FaceDetectorSenstivity.Maximum:
                    return 0.3f;
            }
            throw new ArgumentException("Unknown face detector sensitivity value " + s);
        }

        /// <summary>
        /// Zero means no pause, and the other presets map to 5, 30 and 60 seconds; any other value
        /// throws.
        /// </summary>
        public static TimeSpan TimeBetweenDetectionsValue(FaceTimePreset s)
        {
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
            }
            throw new ArgumentException("Unknown time preset value " + s);
        }

        /// <summary>
        /// Runs after the formatter has filled the fields. It replaces nulls left by missing
        /// optional data with an empty DbId, covered faces on and rotated faces off.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext streamingContext)
        {
            if (_dbId == null)
            {
                _dbId = String.Empty;
            }
            if (_recognizeCoveredFaces == null)
            {
                _recognizeCoveredFaces = true;
            }
            if (_recognizeRotatedFaces == null)
            {
                _recognizeRotatedFaces = false;
            }
        }
    }
}
