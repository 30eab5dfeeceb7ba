/*
 * Client side of a detector plugin that edits per-channel safety gear alert settings in a modal
 * dialog and lists the channel's alert zones. SetSettings gives the dialog a
 * ChannelSpecificSettings built from the current one, or defaults when there is none. It returns
 * new settings only when the dialog is confirmed.
 */
using Gardalor;
using Gardalor.Analysis;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CommonTools.Algorithms.Tracking;
using GUISDK.Helpers;
using HardHatDetection.Common;
using Localization;
using Strings = Localization.Strings;

[PluginHasSettings]
[PluginGUILocalizedName("Plugins.HardHatDetection.DetectorTitle")]
[Guid("AC4507D5-3F91-43B2-BD43-7832E7A984AD")]
[DetectorPluginMarker]
[PluginHasRequiredSettings]
[RequiredBaseAnalyst("8D265EBF-BE7A-4370-A131-4EDEB60E12C3")]
sealed class HardHatVideoAnalystClient : IVideoAnalystClient
{
    public PluginSettings SetSettings(Guid channelId, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
    {
        var oldSettings = (ChannelSpecificSettings)settings.channelSpecificSettings;
        var newSettings = (oldSettings == null) ? ChannelSpecificSettings.GetDefaultSettings() : new ChannelSpecificSettings(oldSettings);

        var view = new AlertSettingsViewModel(channelId, newSettings, settingsHost);

        var window = new SafetyGearSettingsWindow(channelId)
        {
            DataContext = view,
            Owner = AncestorHelper.FindActiveWindow()
        };

        // ShowDialog returns null or false on cancel or close, and then the settings passed in are
        // returned as they were.
        var result = window.ShowDialog();

        if (result != true)
        {
            return settings;
        }

        // General settings are carried over as they are; only the channel part is rebuilt from the
        // view model.
        return new PluginSettings
        {
            generalSettings = settings.generalSettings,
            channelSpecificSettings = view.BuildChannelSettings()
        };
    }

    public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
    {
        return SettingsCloner.Clone<object>(channelSpecificSettings);
    }

    public bool NeedFrameDecodingService()
    {
        return false;
    }

    public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
        var settings = channelSpecificSettings as ChannelSpecificSettings;
        // Null, or settings of another type, give an empty list.
        if (settings == null) return new List<VideoAnalystZone>();

        var result = new List<VideoAnalystZone>();
        foreach (var info in settings.AlertInfos)
        {
            // Each alert becomes one zone with the alert zone's id. It is labelled with the zone
            // template for MovingInZone and the line template for every other type.
            var zoneClient = info.AlertZone.Type == AlertZoneType.MovingInZone
                ? String.Format(Strings.Plugins.HardHatDetection.ZoneTemplateName, info.AlertZone.Name)
                : String.Format(Strings.Plugins.HardHatDetection.LineTemplateName, info.AlertZone.Name);
            var zone = new VideoAnalystZone(info.AlertZone.ZoneId, zoneClient);
            result.Add(zone);
        }

        return result;
    }
}
