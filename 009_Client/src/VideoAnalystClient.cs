/*
 * Supplies the per-channel settings side of the plugin. SetSettings edits a separate settings
 * instance in a modal dialog and returns new PluginSettings only when the dialog is confirmed.
 * GetChannelSpecificSettingsCopy delegates cloning to SettingsCloner. GetZones maps the configured
 * detection zones to VideoAnalystZone descriptors built from each zone's Id and Name. No frame
 * decoding service is requested.
 */
using Gardalor;
using Gardalor.Analysis;
using System;
using System.Collections.Generic;
using System.Linq;
using GUISDK.Helpers;

[PluginHasRequiredSettings, PluginHasSettings, System.Runtime.InteropServices.Guid("35FC4843-AE5F-4954-8C38-B899224ED576"), PluginGUILocalizedName("Plugins.QueueCounter.QueueCounterPluginName")]
internal sealed class VideoAnalystClient : IVideoAnalystClient
{
    public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
    {
        QueueCounter.Common.ChannelSpecificSettings src = settings.channelSpecificSettings as QueueCounter.Common.ChannelSpecificSettings;

        // The view model gets a new instance from the copy constructor, or defaults when
        // channelSpecificSettings is null or of another type, so the dialog never edits the
        // caller's object.
        QueueCounter.Common.ChannelSpecificSettings deepCopy = src == null
            ? QueueCounter.Common.ChannelSpecificSettings.GetDefaultSettings()
            : new QueueCounter.Common.ChannelSpecificSettings(src);

        QueueCounterViewModel viewModel = new QueueCounterViewModel(deepCopy, channel, settingsHost);

        using (QueueCounterSettingsWindow settingsDialog = new QueueCounterSettingsWindow())
        {
            settingsDialog.DataContext = viewModel;
            settingsDialog.Owner = AncestorHelper.FindActiveWindow();

            // ShowDialog returns bool?. A null or false result counts as cancel, and only true
            // builds fresh PluginSettings from the view model.
            if (settingsDialog.ShowDialog().GetValueOrDefault() == true)
                return new PluginSettings() { channelSpecificSettings = viewModel.BuildChannelSettings() };

            // On cancel the caller's settings object is returned as is. The using block disposes
            // the window on both paths.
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
        // A direct cast: another type throws InvalidCastException, and null passes the cast but
        // then fails on DetectionZones.
        QueueCounter.Common.ChannelSpecificSettings setts = (QueueCounter.Common.ChannelSpecificSettings)channelSpecificSettings;
        return setts.DetectionZones.Select(t => new VideoAnalystZone(t.Id, t.Name)).ToList();
    }
}
