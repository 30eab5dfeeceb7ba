/*
 * Supplies the analyst-client hooks for the blur plugin: a modal settings dialog per channel, an
 * empty zone list, and no request for decoded frames. SetSettings edits a separate settings
 * object, so the stored settings are returned as they were when the dialog is not confirmed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using MotionBlur.Common;

[Guid("9B4CFCBB-8144-4F27-865D-D5DFAA8C44F9")]
[PluginGUILocalizedName("Plugins.MotionBlur.PluginName")]
[PluginHasSettings]
internal sealed class MotionBlurAnalystClient : IVideoAnalystClient
{
    public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
    {
        var oldSettings = (ChannelSpecificSettings)settings.channelSpecificSettings;
        // Without stored settings the defaults are edited; otherwise a new object is built from
        // the old settings.
        var newSettings = oldSettings == null ? ChannelSpecificSettings.GetDefaultSettings() : new ChannelSpecificSettings(oldSettings);
        var vm = new ChannelBlurViewModel(channel, newSettings);
        var view = new BlurringSettingsWindow { DataContext = vm };

        var result = view.ShowDialog();
        // Only an explicit true from ShowDialog commits the dialog's channel settings. False or
        // null returns the original settings object. General settings are carried over as they
        // are.
        return result.HasValue && result.Value ? new PluginSettings { generalSettings = settings.generalSettings, channelSpecificSettings = view.GetChannelSettings() } : settings;
    }

    public bool NeedFrameDecodingService()
    {
        return false;
    }

    public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
        return new List<VideoAnalystZone>();
    }

    public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
    {
        return SettingsCloner.Clone<object>(channelSpecificSettings);
    }

    public MotionBlurAnalystClient()
    {
    }
}
