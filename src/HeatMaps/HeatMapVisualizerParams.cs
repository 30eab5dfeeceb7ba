/*
 * Serializable visualizer parameters that hold whether the heat-map overlay is shown.
 */
using System;
using System.Runtime.Serialization;
using Gardalor.GUI;

namespace HeatMaps
{
    [Serializable]
    class HeatMapVisualizerParams
    {
        [Obsolete]
        [OptionalField]
        public ParameterWithChangeHandler<bool> ShowHeatMap;

        [OptionalField]
        private bool _isShowHeatMap;

        public bool IsShowHeatMap
        {
            get { return _isShowHeatMap; }
            set { _isShowHeatMap = value; }
        }

        public static HeatMapVisualizerParams Create()
        {
            return new HeatMapVisualizerParams();
        }

        HeatMapVisualizerParams()
        {
            
        }

        /// <summary>
        /// Moves data saved with the obsolete ShowHeatMap field into _isShowHeatMap and then drops
        /// the old field, so later saves carry only the new flag. OptionalField lets data that
        /// lacks either field still deserialize.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            if (ShowHeatMap != null)
            {
                _isShowHeatMap = ShowHeatMap.GetValue();
                ShowHeatMap = null;
            }
        }
    }
}
