using Gardalor;
using Gardalor.Analysis;
using System;
using System.Collections.Generic;

/// <summary>
/// Referenced by the client plugin's visualiser registration; changing it unlinks the overlays.
/// </summary>
[System.Runtime.InteropServices.Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
[PluginHasSettings]
[PluginGUILocalizedName("Plugins.SmokeFireDetector.PluginName")]
public class SmokeFireDetectorAnalystClient : IVideoAnalystClient
{
    public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService)
    {
        // Missing or foreign channel settings are replaced by defaults, so the cast below cannot
        // fail.
        if (!(settings.channelSpecificSettings is SmokeFireDetectorLogic.SmokeFireDetectorSettings))
            settings.channelSpecificSettings = SmokeFireDetectorLogic.SmokeFireDetectorSettings.DefaultSettings();

        // The editor works on a copy, so a cancelled edit leaves the stored settings untouched.
        var updatedSettings = ((SmokeFireDetectorLogic.SmokeFireDetectorSettings)settings.channelSpecificSettings).CreateCopy();

        if (SmokeFireDetector.Client.Configurator.SmokeFireDetectorSettingsEditor.UpdateSettings(channel, settingsHost, ref updatedSettings))
            return new PluginSettings() { generalSettings = settings.generalSettings, channelSpecificSettings = updatedSettings };

        return settings;
    }

    public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
        // No zones are exposed; detection covers the whole frame.
        return new List<VideoAnalystZone>();
    }

    public bool NeedFrameDecodingService()
    {
        return false;
    }
}
