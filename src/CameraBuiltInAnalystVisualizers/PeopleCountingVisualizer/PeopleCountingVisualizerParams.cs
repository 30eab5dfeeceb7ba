/*
 * Stored settings for the people counting visualizer, holding whether the panel is shown.
 */
using System;

namespace CameraBuiltInAnalystVisualizers.PeopleCountingVisualizer
{
    [Serializable]
    [GardalorSerializable]
    class PeopleCountingVisualizerParams
    {
        /// <summary>
        /// Defaults to false, so a freshly created params object starts with the panel hidden.
        /// </summary>
        bool _isPeopleCountingPanelEnabled;

        public bool IsPeopleCountingPanelEnabled
        {
            get { return _isPeopleCountingPanelEnabled; }
            set { _isPeopleCountingPanelEnabled = value; }
        }
    }
}
