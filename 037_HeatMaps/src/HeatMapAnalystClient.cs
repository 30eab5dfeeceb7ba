/*
 * Client side of the heat-map analyst: it edits settings through a modal HeatMapSettingsWindow,
 * copies channel settings through SettingsCloner, asks for no frame decoding and reports no zones.
 */
using HeatMaps.Common;
using HeatMaps.GUI;
using HeatMaps.GUI.Report;
using HeatMaps.Logic;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Plans;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using HeatMapGeneralSettings = HeatMaps.Logic.HeatMapGeneralSettings;

[PluginHasSettings]
[PluginHasRequiredSettings]
[PluginGUILocalizedName("Plugins.HeatMaps.HeatMapPluginName")]
[PluginRegistration]
[Guid("EDF48EE0-78B0-45C0-93A0-98E739996124")]
sealed class HeatMapAnalystClient : IVideoAnalystClient
{
    public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
    {
        // The as casts give null when the settings hold other types, and the window receives those
        // nulls as they are.
        var channelSpecificSettings = settings.channelSpecificSettings as HeatMapChannelSpecificSettings;
        var requestStatisticsSettings = settings.generalSettings as HeatMapGeneralSettings;

        var settingsWindow = new HeatMapSettingsWindow(channel, channelSpecificSettings, requestStatisticsSettings, settingsHost);

        // The dialog is owned by the application's active window; with no application or no active
        // window the owner is null.
        settingsWindow.Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);

        var showResult = settingsWindow.ShowDialog();

        // ShowDialog returns a nullable bool, so only an explicit true builds new settings; false
        // or null returns the settings passed in.
        if (showResult == true)
        {
            return new PluginSettings()
            {
                generalSettings = new HeatMapGeneralSettings(settingsWindow.GetGeneralSettings()),
                channelSpecificSettings = new HeatMapChannelSpecificSettings(settingsWindow.GetChannelSettings()),
            };
        }
        else
        {
            return settings;
        }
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
        return new List<VideoAnalystZone>();
    }
}
