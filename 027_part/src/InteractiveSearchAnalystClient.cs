/*
 * Opens a modal settings dialog for one channel and returns the settings the user confirmed. The
 * dialog is seeded from the plugin's stored channel settings when they exist. Otherwise it uses
 * the legacy channel configuration, but only if that channel has the legacy flag set, and falls
 * back to defaults in every other case. On confirmation the indexing flag is also written onto the
 * channel in the common configuration, separately from the returned object. The remaining members
 * say no frame decoding is needed, clone settings, and report no zones.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Config;
using GUISDK.Helpers;
using InteractiveSearch.Common;

[System.Runtime.InteropServices.Guid("11EA4B56-559B-4AB7-B8A7-80EB116BF56D")]
[RequiredBaseAnalystAttribute("8D265EBF-BE7A-4370-A131-4EDEB60E12C3")]
[PluginHasSettings]
[PluginHasRequiredSettings]
[PluginGUILocalizedName("Configurator.ChannelTab.InteractiveSearch")]
sealed class InteractiveSearchAnalystClient : IVideoAnalystClient
{
    public PluginSettings SetSettings(
       Guid channelId,
       ISettingsHost settingsHost,
       PluginSettings settings,
       Object decodingService,
       IPluginClientToolSet pluginClientToolSet)
    {
        InteractiveSearchChannelSettings channelSettings;

        // проверяем есть ли настройки плагина используем их
        InteractiveSearchChannelSettings channelSettingsFromMPO =
          (InteractiveSearchChannelSettings)settings.channelSpecificSettings;
        if (channelSettingsFromMPO != null)
        {
            // A new settings object is built from the stored one, so the dialog does not work on
            // the instance held in `settings`.
            channelSettings = new InteractiveSearchChannelSettings(channelSettingsFromMPO);
        }
        else
        {
            // в первый раз при установке плагина в маркетпэйсе пытаемся
            // подтянуть старые настройки из конфигуратора

            var targetCommonConfig = (CommonConfig)settingsHost.CommonConfig;
            if (targetCommonConfig != null)
            {
                var channelInfo = targetCommonConfig.ChannelsConfig.GetChannel(channelId);
                // A missing channel and a channel without the legacy flag both fall through to
                // defaults, the same result as a missing common config.
                if ((channelInfo != null) && (channelInfo.IsLegacyInteractiveSearchEnabled))
                {
                    channelSettings = new InteractiveSearchChannelSettings(channelInfo);
                }
                else
                {
                    channelSettings = InteractiveSearchChannelSettings.GetDefaultSettings();
                }
            }
            else
            {
                channelSettings = InteractiveSearchChannelSettings.GetDefaultSettings();
            }
        }

        var vm = new InteractiveSearchChannelSettingsViewModel(channelId, settingsHost, channelSettings);

        Window window = new InteractiveSearchSettingsWindow { DataContext = vm, Owner = AncestorHelper.FindActiveWindow() };

        var res = window.ShowDialog();

        // `ShowDialog` returns a nullable bool, and only an explicit true applies changes; false
        // or null returns the incoming `settings` unchanged.
        if (res == true)
        {
            channelSettings = vm.BuildSettings();
            var targetCommonConfig = (CommonConfig)settingsHost.CommonConfig;
            if (targetCommonConfig != null)
            {
                var targetChannel = (SecChannel)targetCommonConfig.ChannelsConfig.GetChannel(channelId);
                if (targetChannel != null)
                {
                    // This side effect writes the indexing flag directly into the channel's common
                    // configuration, independent of the returned settings.
                    targetChannel.IsIndexatorEnabled = channelSettings.IsIndexing;
                }
            }

            return new PluginSettings
            {
                channelSpecificSettings = channelSettings,
            };
        }

        return settings;
    }

    public Boolean NeedFrameDecodingService()
    {
        return false;
    }

    public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
    {
        return SettingsCloner.Clone<object>(channelSpecificSettings);
    }

    public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
        // A new empty list is returned on every call, whatever settings are passed.
        return new List<VideoAnalystZone>();
    }
}
