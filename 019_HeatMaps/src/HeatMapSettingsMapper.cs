/*
 * Copies the show and save flags from external heat-map settings into new channel-specific
 * settings, leaving any other fields at their defaults.
 */
using Gardalor.Utilities;
using HeatMaps;
using HeatMaps.Logic;

static class HeatMapSettingsMapper
{
    public static HeatMapChannelSpecificSettings ToChannelSettings(HeatMapSettingsExternal settings)
    {
        return new HeatMapChannelSpecificSettings
        {
            NeedToShowHeatMap = settings.NeedToShowHeatMap,
            IsSaveHMData = settings.IsSaveHMData
        };
    }
}
