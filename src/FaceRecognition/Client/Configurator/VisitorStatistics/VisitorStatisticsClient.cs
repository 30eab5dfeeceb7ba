/*
 * Visitor-statistics client plugin that reuses the Complete edition's settings window and view
 * model, passing true as the view model's extra flag. Edited settings are returned only when the
 * dialog is confirmed. The plugin reports no zones, needs no frame decoding and copies channel
 * settings by XML deep copy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using FaceRecognition.Client.Configurator.Complete;

namespace FaceRecognition.Client.Configurator.VisitorStatistics
{
    [Guid("BB3B38A2-22D4-41B1-A577-32F2CF109F2B")]
    [PluginGUILocalizedName("Plugins.FaceRecognitionVisitorStatistics.PluginName")]
    [PluginHasSettings]
    internal sealed class VisitorStatisticsClient : IVideoAnalystClient
    {
        public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost,
            PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
        {
            var viewModel = new CompleteSettingsVm(settings, settingsHost, true);
            var window = new CompleteSettingsWindow(channel)
            {
                DataContext = viewModel
            };

            // Only an explicit true from ShowDialog takes the edited values; cancel or close
            // returns the incoming settings.
            return window.ShowDialog() is true ? viewModel.GetSettings() : settings;
        }

        public bool NeedFrameDecodingService()
        {
            return false;
        }

        public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
        {
            return DeepCopyHelper.DeepyCopyByXml(channelSpecificSettings);
        }

        public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
        {
            return new List<VideoAnalystZone>();
        }
    }
}
