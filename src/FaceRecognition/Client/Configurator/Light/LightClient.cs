/*
 * Light-edition client plugin for a channel. SetSettings opens a modal dialog bound to a
 * LightSettingsVm and returns the edited settings only when the dialog is confirmed. The plugin
 * reports no zones, needs no frame decoding and copies channel settings through an XML deep copy.
 * It also builds the settings control used by scheduled face-recognition reports.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.ScheduledReports;
using FaceRecognition.Client.Common;
using FaceRecognition.Client.ReportGeneration;
using FaceRecognition.Client.ScheduledReports;
using FaceRecognition.Settings;

namespace FaceRecognition.Client.Configurator.Light
{
    using ScheduledReportSettingsControl = FaceRecognition.Client.ScheduledReports.ScheduledReportSettingsControl;

    [PluginHasSettings]
    [PluginGUILocalizedName("Plugins.FaceRecognitionLight.PluginName")]
    [Guid("74C3C7B3-21CC-440D-9AE4-8A041EADC240")]
    internal sealed class LightClient : IVideoAnalystClient, IReportingPluginExtender
    {
        public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost,
            PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
        {
            var viewModel = new LightSettingsVm(settings, settingsHost);
            var window = new LightSettingsWindow(channel)
            {
                DataContext = viewModel
            };

            // ShowDialog returns a nullable bool, so only an explicit true takes the view model's
            // values. A false or null result hands back the caller's original settings object
            // unchanged.
            return window.ShowDialog() is true ? viewModel.GetSettings() : settings;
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
            return DeepCopyHelper.DeepyCopyByXml(channelSpecificSettings);
        }

        public IScheduledReportSettingsControl CreateReportSettingsControl(IScheduledReportSettings reportSettings, IPluginClientToolSet pluginClientToolSet)
        {
            // A null or differently typed reportSettings falls back to the defaults, so the
            // control always receives a FaceRecognitionScheduledReportSettings.
            var faceRecognitionScheduledReportSettings = reportSettings as FaceRecognitionScheduledReportSettings ?? FaceRecognitionScheduledReportSettings.GetDefaultSettings();
            // The face context is built for the Light analyst id, the same id the settings view
            // model passes to its work-time zone editor.
            var faceContext = FaceContext.Create(ClientFaceUtils.LightAnalystId, pluginClientToolSet, Guid.Empty);
            var faceMetadata = new FaceScheduledReportCapability();
            return new ScheduledReportSettingsControl(faceContext, faceRecognitionScheduledReportSettings, faceMetadata);
        }
    }
}
