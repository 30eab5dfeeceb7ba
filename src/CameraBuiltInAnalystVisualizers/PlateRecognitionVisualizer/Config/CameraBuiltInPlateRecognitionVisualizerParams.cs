/*
 * Stored settings for the plate recognition visualizer, holding whether the plate feed is shown.
 */
using System;

namespace CameraBuiltInAnalystVisualizers.PlateRecognitionVisualizer.Config
{
    [Serializable]
    [GardalorSerializable]
    class CameraBuiltInPlateRecognitionVisualizerParams
    {
        /// <summary>
        /// The optional argument defaults to false, so new instances start with the feed hidden
        /// unless the caller passes true.
        /// </summary>
        public CameraBuiltInPlateRecognitionVisualizerParams(bool isPlateFeedDisplayed = false)
        {
            _isPlateFeedDisplayed = isPlateFeedDisplayed;
        }

        bool _isPlateFeedDisplayed;

        public bool IsPlateFeedDisplayed
        {
            get { return _isPlateFeedDisplayed; }
            set { _isPlateFeedDisplayed = value; }
        }
    }
}
