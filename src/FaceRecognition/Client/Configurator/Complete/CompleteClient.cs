using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;

namespace FaceRecognition.Client.Configurator.Complete
{
    /// <summary>
    /// The complete face recognition's analyst client (ClientFaceUtils.CompleteAnalystId): its settings edited in
    /// CompleteSettingsWindow, as the visitor statistics' client does without the visitor flag.
    /// </summary>
    [Guid("F5F3730A-715B-402D-A660-EAAE2832A613")]
    [PluginGUILocalizedName("Plugins.FaceRecognitionComplete.PluginName")]
    [PluginHasSettings]
    internal sealed class CompleteClient : IVideoAnalystClient
    {
        public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost,
            PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
        {
            var viewModel = new CompleteSettingsVm(settings, settingsHost, false);
            var window = new CompleteSettingsWindow(channel)
            {
                DataContext = viewModel
            };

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
