/*
 * Lets the user edit a channel's smoke and fire settings, and reports that the analyst has no
 * zones and needs no frame decoding. SetSettings edits a clone, so the stored settings change only
 * when the editor confirms.
 */
using Gardalor;
using Gardalor.Analysis;
using System;
using System.Collections.Generic;

[System.Runtime.InteropServices.Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
[PluginHasSettings]
[PluginGUILocalizedName("Plugins.SmokeFireDetector.PluginName")]
public class SmokeFireDetectorAnalystClient : IVideoAnalystClient
{
    public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
    {
        // Anything other than SmokeFireDetectorSettings, including null, is replaced by defaults
        // on the passed-in object itself.
        if (!(settings.channelSpecificSettings is SmokeFireDetectorLogic.SmokeFireDetectorSettings))
            settings.channelSpecificSettings = SmokeFireDetectorLogic.SmokeFireDetectorSettings.GetDefaultSettings();

        var updatedSettings = SettingsCloner.Clone<SmokeFireDetectorLogic.SmokeFireDetectorSettings>(settings.channelSpecificSettings);

        if (SmokeFireDetector.Client.Configurator.SmokeFireDetectorSettingsEditor.UpdateSettings(channel, settingsHost, ref updatedSettings))
            return new PluginSettings() { generalSettings = settings.generalSettings, channelSpecificSettings = updatedSettings };

        // If the edit is cancelled, the original object is returned, carrying defaults if they
        // were filled in above.
        return settings;
    }

    public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
        return new List<VideoAnalystZone>();
    }

    public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
    {
        return SettingsCloner.Clone<object>(channelSpecificSettings);
    }

    public bool NeedFrameDecodingService()
    {
        return false;
    }
}
