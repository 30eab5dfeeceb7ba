/*
 * Analyst client with no behaviour of its own: SetSettings hands back the settings it gets,
 * NeedFrameDecodingService is false and GetZones always yields an empty list. Only
 * GetChannelSpecificSettingsCopy does work, returning a deep copy of the settings object.
 */
using Gardalor;
using Gardalor.Analysis;
using System.Collections.Generic;
using System.Windows;
using Gardalor.Collections;
using Localization;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// AutoZoomPlugin reads this Guid attribute through typeof(AutoZoomAnalystClient).GUID and
/// registers it as the sole profile of AutoZoomVisualiser.
/// </summary>
[Guid("87206a47-7423-4060-b4ec-a9efc518ea78")]
[PluginGUILocalizedName("Plugins.AutoZoom.AutoZoomPluginName")]
public class AutoZoomAnalystClient : IVideoAnalystClient
{
    public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
    {
        return settings;
    }

    public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
    {
        return ObjectCopier.DeepCopy<object>(channelSpecificSettings);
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
