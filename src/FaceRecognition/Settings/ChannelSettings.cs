/*
 * Holds a channel's editable face-recognition settings and raises PropertyChanged on every
 * property set, so bound views refresh. The MinFaceSize and MaxFaceSize setters clamp against each
 * other so the minimum never exceeds the maximum. Threshold is also exposed as
 * UnknownFaceThreshold through a float cast. Covered-face recognition is fixed on and rotated-face
 * recognition is fixed off.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Gardalor;
using FaceRecognition;

namespace FaceRecognition.Settings
{
    [Serializable, GardalorSerializable()]
    public class ChannelSettings : IFaceRecognitionChannelSettings, INotifyPropertyChanged
    {
        private const double FaceSizeToEyesFactor = 2;
        /// <summary>
        /// The field: target puts NonSerialized on the event's backing field, so subscribers are
        /// not serialized along with the settings.
        /// </summary>
        [field:NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        private double _maxFaceSize;
        private double _minFaceSize;
        private int _samplesPerIndex;
        private double _threshold;
        private System.TimeSpan _timeBetweenDetections;
        private string _dbId;
        public float UnknownFaceThreshold
        {
            get { return (float)_threshold; }
        }

        public bool RecognizeCoveredFaces
        {
            get { return true; }
        }

        public bool RecognizeRotatedFaces
        {
            get { return false; }
        }

        /// <summary>
        /// Defaults are face sizes 0.06 to 0.8, four samples per index, threshold 0.9, no pause
        /// between detections and an empty DbId.
        /// </summary>
        public ChannelSettings()
        {
            _maxFaceSize = 0.8;
            _minFaceSize = 0.06;
            _samplesPerIndex = 4;
            _threshold = 0.9;
            _timeBetweenDetections = System.TimeSpan.FromSeconds(0);
            _dbId = string.Empty;
        }

        /// <summary>
        /// The fields are first seeded with the widest range, 0 to 1, so the clamping setters
        /// accept the copied values, and min is copied before max. Without the seed, max would
        /// still be 0 and MinFaceSize 0.06 would be clamped to 0. A source min above 1 is still
        /// clamped to 1.
        /// </summary>
        public ChannelSettings(ChannelSettings channelSettings)
        {
            _maxFaceSize=1;
            _minFaceSize = 0;
            MinFaceSize = channelSettings.MinFaceSize;
            MaxFaceSize = channelSettings.MaxFaceSize;
            Threshold = channelSettings.Threshold;
            SamplesPerIndex = channelSettings.SamplesPerIndex;
            TimeBetweenDetections = channelSettings.TimeBetweenDetections;
            DbId = channelSettings.DbId;
        }

        public double MinFaceSize
        {
            get
            {
                return _minFaceSize;
            }

            set
            {
                // A value above the current maximum stores the maximum, so with max 0.8 setting
                // 0.9 stores 0.8. The event fires even when the value was clamped.
                _minFaceSize = (value > MaxFaceSize) ? MaxFaceSize : value;
                NotifyPropertyChanged("MinFaceSize");
            }
        }

        public double MaxFaceSize
        {
            get
            {
                return _maxFaceSize;
            }
            set
            {
                // This is the mirror clamp, so order matters when moving both bounds. With min
                // 0.06 and max 0.3, to reach min 0.5 and max 0.8, set MaxFaceSize first; setting
                // MinFaceSize first would clamp it to 0.3.
                _maxFaceSize = (value < MinFaceSize) ? MinFaceSize : value;
                NotifyPropertyChanged("MaxFaceSize");
            }
        }

        public double Threshold
        {
            get
            {
                return _threshold;
            }
            set
            {
                _threshold = value;
                NotifyPropertyChanged("Threshold");
            }
        }

        public int SamplesPerIndex
        {
            get
            {
                return _samplesPerIndex;
            }
            set
            {
                _samplesPerIndex = value;
                NotifyPropertyChanged("SamplesPerIndex");
            }
        }

        public System.TimeSpan TimeBetweenDetections
        {
            get
            {
                return _timeBetweenDetections;
            }
            set
            {
                _timeBetweenDetections = value;
                NotifyPropertyChanged("TimeBetweenDetections");
            }
        }

        public string DbId
        {
            get
            {
                return _dbId;
            }
            set
            {
                _dbId = value;
                NotifyPropertyChanged("DbId");
            }
        }

        /// <summary>
        /// Handlers run synchronously on the thread that set the property.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
