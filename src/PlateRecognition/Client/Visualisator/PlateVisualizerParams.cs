using System;
using System.Runtime.Serialization;

namespace PlateRecognition.Client.Visualisator
{
    /// <summary>Which plates PlateInfoVisualizer shows as slots (its menu's three radio items).</summary>
    [Serializable]
    [GardalorSerializable]
    public enum PlateClientViewModes
    {
        PCViewAllPlates = 0,
        PCViewInterceptPlates,
        PCViewNonePlates
    }

    /// <summary>
    /// PlateInfoVisualizer's viewing options that the viewer keeps between shows (PluginVisualizerParams.ParamsRef):
    /// the plates shown and whether the barrier buttons are.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class PlateVisualizerParams
    {
        [OptionalField]
        private PlateClientViewModes _viewMode;
        [OptionalField]
        private bool _isShowBarrier;

        public PlateClientViewModes ViewMode
        {
            get => _viewMode;
            set => _viewMode = value;
        }

        public bool IsShowBarrier
        {
            get => _isShowBarrier;
            set => _isShowBarrier = value;
        }

        /// <summary>The options of a viewer that has none yet: all plates, no barrier buttons.</summary>
        public static PlateVisualizerParams Create()
        {
            return new PlateVisualizerParams();
        }
    }
}
