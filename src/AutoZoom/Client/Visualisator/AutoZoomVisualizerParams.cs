/*
 * Serializable per-visualiser parameters holding the auto-zoom mode. Older data kept the mode in
 * the obsolete Mode field. After deserialization, OnDeserializedMethod copies that value into
 * AutoZoomMode and clears Mode, so only the new field remains in use. The constructor is private,
 * so instances come from Create or from deserialization.
 */
using Gardalor;
using Gardalor.GUI;
using System;
using System.Runtime.Serialization;

namespace AutoZoom.Client.Visualisator
{
    [Serializable]
    [GardalorSerializable]
    internal class AutoZoomVisualizerParams
    {
        [Obsolete][OptionalField]
        public ParameterWithChangeHandler<AutoZoomModes> Mode;

        /// <summary>
        /// Marked optional, so data without this field deserializes with it left at NoZoom.
        /// </summary>
        [OptionalField] private AutoZoomModes _autoZoomMode;
        public AutoZoomModes AutoZoomMode
        {
            get { return _autoZoomMode; }
            set { _autoZoomMode = value; }
        }

        public static AutoZoomVisualizerParams Create()
        {
            return new AutoZoomVisualizerParams();
        }

        private AutoZoomVisualizerParams()
        {
        }

        [OnDeserialized]
        void OnDeserializedMethod(StreamingContext context)
        {
            if (Mode != null)
            {
                AutoZoomMode = Mode.GetValue();
                Mode = null;
            }
        }
    }

    enum AutoZoomModes
    {
        /// <summary>
        /// NoZoom is the zero value, so freshly created params start with zoom off.
        /// </summary>
        NoZoom,
        FullScreen,
        MultipleAreas
    }
}
