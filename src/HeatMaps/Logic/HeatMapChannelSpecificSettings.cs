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

        public HeatMapChannelSpecificSettings()
        {
        }

        // 037's HeatMapAnalystClient keeps a copy of the settings its window returns.
        public HeatMapChannelSpecificSettings(HeatMapChannelSpecificSettings settings)
        {
            NeedToShowHeatMap = settings.NeedToShowHeatMap;
            IsSaveHMData = settings.IsSaveHMData;
        }
    }
}
