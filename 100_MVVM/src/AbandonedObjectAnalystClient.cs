/*
 * Provides the client side of an abandoned-object analyst plugin: settings editing and the zone
 * list. SetSettings builds a new settings object from the channel settings, or from defaults when
 * there are none, and edits it in a modal window. New settings are returned only when the dialog
 * is confirmed. GetZones always reports one fixed zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.GUI;
using AbandonedObject.Common;
using Localization;
using Strings = Localization.Strings;
using Application = System.Windows.Application;
using CommonTools;

[Guid("EDF48EE0-55B0-75C0-93A0-98E739AA6124")]
[PluginHasRequiredSettings]
[RequiredSettings]
[PluginHasSettings]
[PluginGUILocalizedName("Plugins.AbandonedObject.PluginName")]
internal class AbandonedObjectAnalystClient : IVideoAnalystClient
{
    public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
    {
        // A null value falls through to defaults, but the cast throws if channelSpecificSettings
        // holds any other type.
        var sourceSettings = (AbandonedObjectSettings) settings.channelSpecificSettings;
        var copySettings = sourceSettings == null
            ? AbandonedObjectSettings.DefaultSettings()
            : new AbandonedObjectSettings(sourceSettings);
        var window = new AbandonedObjectClientSettingsWindow(channel, copySettings)
        {
            Owner = Application.Current?.Windows
                .OfType<Window>()
                .SingleOrDefault(x => x.IsActive)
        };
        bool? result = window.ShowDialog();
        // A cancelled or closed dialog yields null or false, and then the caller's own settings
        // object comes back unchanged.
        if(result != null && result.Value)
            return new PluginSettings
            {
                generalSettings = settings.generalSettings,
                channelSpecificSettings = copySettings
            };
        return settings;
    }

    public bool NeedFrameDecodingService()
    {
        return false;
    }

    public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
    {
        return SettingsCloner.Clone<object>(channelSpecificSettings);
    }

    public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
        // The single zone has an empty Guid and never depends on channelSpecificSettings.
        return new List<VideoAnalystZone>
        {
            new VideoAnalystZone(Guid.Empty, Strings.Plugins.AbandonedObject.ZoneSettings)
        };
    }
}
