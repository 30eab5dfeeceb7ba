/*
 * Builds a new channel-specific settings object by copying only the show-heat-map and save-data
 * flags from the external settings.
 */
using HeatMaps;
using HeatMaps.Logic;

internal static class HeatMapSettingsConverter
{
    public static HeatMapChannelSpecificSettings ToChannelSettings(HeatMapSettingsExternal heatMapSettingsExternal)
    {
        return new HeatMapChannelSpecificSettings
        { 
            NeedToShowHeatMap = heatMapSettingsExternal.NeedToShowHeatMap,
            IsSaveHMData = heatMapSettingsExternal.IsSaveHMData
        };
    }        
}
