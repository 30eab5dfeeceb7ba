/*
 * Serializable set of switches for what the tracker visualizer draws (zones, tracks, track
 * rectangles) and whether it shows warning messages. Each is a plain field-backed property.
 */
namespace Tracking.Client
{
    [System.AlarusSerializable]
    [System.Serializable]
    internal class TrackerVisualizerParams
    {
        /// <summary>
        /// OptionalField lets data that lacks these fields still deserialize. A missing field keeps
        /// its type default.
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        bool _isDrawZones;

        [System.Runtime.Serialization.OptionalField]
        bool _isDrawTracks;

        [System.Runtime.Serialization.OptionalField]
        bool _isDrawTrackRects;

        /// <summary>
        /// The true initializer applies to new instances. Standard serialization does not run field
        /// initializers, so data saved without this field reads back as false.
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        private bool _showWarningMessages = true;

        public bool IsDrawZones {
            get {
                return _isDrawZones;
            }
            set {
                _isDrawZones = value;
            }
        }

        public bool IsDrawTracks {
            get {
                return _isDrawTracks;
            }
            set {
                _isDrawTracks = value;
            }
        }

        public bool IsDrawTrackRects {
            get {
                return _isDrawTrackRects;
            }
            set {
                _isDrawTrackRects = value;
            }
        }

        public bool ShowWarningMessages 
        {
            get 
            {
                return _showWarningMessages;
            }

            set 
            {
                _showWarningMessages = value; 
            }
        }
    }
}
