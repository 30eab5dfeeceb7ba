using System;

namespace HeatMaps.Logic
{
    /// <summary>
    /// A channel's heat map settings: show the heat map over its live video, save its heat maps on the plans.
    /// </summary>
    [Serializable]
    public class HeatMapChannelSpecificSettings
    {
        public bool NeedToShowHeatMap { get; set; }

        public bool IsSaveHMData { get; set; }
    }
}
