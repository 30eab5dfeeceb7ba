/*
 * Holds serializable on/off flags for what a visualizer shows: object rectangles, alert zones and
 * warning messages.
 */
using System;
using System.Runtime.Serialization;

namespace HardHatDetection.Client
{
    [Serializable, GardalorSerializable]
    class VisualizerParams
    {
        bool _showObjRects;
        bool _showAlertZones;

        /// <summary>
        /// Lets data saved without this field still deserialize; the field then stays false.
        /// </summary>
        [OptionalField]
        bool _showWarningMessages;

        /// <summary>
        /// Object rectangles start shown and alert zones hidden.
        /// </summary>
        public VisualizerParams()
        {
            _showObjRects = true;
            _showAlertZones = false;
        }

        public bool ShowObjRects
        {
            get { return _showObjRects; }
            set { _showObjRects = value; }
        }

        public bool ShowAlertZones
        {
            get { return _showAlertZones; }
            set { _showAlertZones = value; }
        }

        public bool ShowWarningMessages
        {
            get { return _showWarningMessages; }
            set { _showWarningMessages = value; }
        }
    }
}
