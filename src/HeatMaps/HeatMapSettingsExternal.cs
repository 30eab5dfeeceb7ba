/*
 * Serializable external form of the heat-map settings, with saving data off by default.
 */
using System;

namespace HeatMaps
{
    [Serializable]
    public class HeatMapSettingsExternal
    {
        public bool NeedToShowHeatMap { get; set; }
        public bool IsSaveHMData { get; set; }

        public HeatMapSettingsExternal()
        {
            this.IsSaveHMData = false;
        }
    }
}
