/*
 * Holds the visualizer's serializable show-zones setting. After deserialization, it moves a value
 * written in the older ParameterWithChangeHandler field into a plain bool.
 */
using System;
using System.Runtime.Serialization;
using Gardalor;
using Gardalor.GUI;

namespace CrowdCounter.Client
{
    [Serializable]
    [GardalorSerializable()]
    internal class CrowdCounterVisualizerParams
    {
        /// <summary>
        /// Устарел, нужен только для возможности десериализации старых файлов
        /// </summary>
        [Obsolete]
        [OptionalField]
        public ParameterWithChangeHandler<bool> ShowZones;

        /// <summary>
        /// OptionalField lets data without this field load; the field then stays false unless the
        /// migration below sets it.
        /// </summary>
        [OptionalField]
        private bool _isShowZones;
        public bool IsShowZones
        {
            get => _isShowZones;
            set
            {
                _isShowZones = value;
            }
        }

        public static CrowdCounterVisualizerParams Create()
        {
            return new CrowdCounterVisualizerParams();
        }

        /// <summary>
        /// Private, so instances come only from Create or from deserialization.
        /// </summary>
        private CrowdCounterVisualizerParams()
        {
        }

        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            // перенос из ParameterWithChangeHandler в обычный bool
            if (ShowZones != null)
            {
                _isShowZones = ShowZones.GetValue();
                ShowZones = null;
            }
        }
    }
}
