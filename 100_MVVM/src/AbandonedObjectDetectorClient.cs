/*
 * Connects the abandoned-object analyst's settings to the host. SetSettings shows a modal settings
 * window for one channel. It returns either the edited settings or settings built before the
 * window opened, and it always keeps the incoming general settings. GetZones lists each configured
 * zone's id and name, and copying settings is left to SettingsCloner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using AbandonedObjectDetection;
using AbandonedObjectDetection.GUI.MVVM;
using System.Windows;

[Guid("EDF48EE0-55B0-75C0-93A0-98E739AA6124")]
[PluginHasSettings]
[PluginGUILocalizedName("Plugins.AbandonedObjectDetector.PluginName")]
class AbandonedObjectDetectorClient : IVideoAnalystClient
{
    public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
    {
        // This object is built before the window receives result, so a cancel returns an object
        // constructed from the settings as they were before the dialog, not the object the window
        // was given.
        var defaultSettingsChannel = new AnalystSettings(settings.channelSpecificSettings as AnalystSettings);
        var result = settings.channelSpecificSettings as AnalystSettings;
        using (var settingsViewModel = new AbandonedObjectDetection.GUI.MVVM.AnalystSettingsView(channel, result))
        {
            // The owner is the application's single active window, or null when no window is
            // active or there is no current Application; SingleOrDefault throws if several windows
            // are active.
            settingsViewModel.Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);

            settingsViewModel.ShowDialog();

            if (settingsViewModel.DialogResult == true)
            {
                result = settingsViewModel.GetAnalystSettings();
            }
            else
            {
                result = defaultSettingsChannel;
            }

            return new PluginSettings
            {
                generalSettings = settings.generalSettings,
                channelSpecificSettings = result
            };
        }
    }

    public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
        var result = new List<VideoAnalystZone>();
        var channelSettings = channelSpecificSettings as AnalystSettings;

        // Input that is not AnalystSettings, or a null zone list, gives an empty list rather than
        // null.
        if (channelSettings?.ZonesWithSettings == null) return result;
        result.AddRange(channelSettings.ZonesWithSettings.Select(zone => new VideoAnalystZone(zone.Base.Id, zone.Base.Name)));

        return result;
    }

    public bool NeedFrameDecodingService() => false;

    public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
    {
        return SettingsCloner.Clone<object>(channelSpecificSettings);
    }
}
