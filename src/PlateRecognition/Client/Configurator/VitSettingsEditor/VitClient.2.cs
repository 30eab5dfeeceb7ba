/*
 * Acts as the plugin's client entry point for channel settings and scheduled reports. SetSettings
 * opens a modal editor over the channel's current settings and returns new settings built from the
 * edit when the dialog is accepted, or the given settings otherwise. CreateReportSettingsControl
 * wires a report settings view model, a capability and a car context into a control. Zones are
 * always empty and frame decoding is not requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.ScheduledReports;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Events;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
    using PlateRecognition.Client.Configurator.ScheduledReports;
    using Settings = AutoVPRSPlugin.Settings;

    [Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9")]
    [PluginHasSettings]
    [PluginHasRequiredSettings]
    [PluginGUILocalizedName("AutoVPRSPlugin.VitFullPluginName")]
    class VitClient : IVideoAnalystClient, IScheduledReportsClient
    {
        public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
        {
            Settings mySettings = new Settings();
            // Channel settings start as defaults and are replaced only by a provided
            // ChannelSettings instance, and an object of another type falls back to defaults.
            // General settings are replaced only when provided, and an object of another type
            // becomes a new GeneralSettings.
            mySettings.ChannelSettings = ChannelSettings.Default();

            if (settings.channelSpecificSettings != null)
            {
                mySettings.ChannelSettings = (settings.channelSpecificSettings as ChannelSettings) ?? ChannelSettings.Default();
            }

            if (settings.generalSettings != null)
            {
                mySettings.GeneralSettings = (settings.generalSettings as GeneralSettings) ?? new GeneralSettings();
            }

            var viewModel = new VitSettingsEditorVm(settings.channelSpecificSettings as ChannelSettings ?? mySettings.ChannelSettings);
            // The owner is the single active application window, or null when there is no current
            // application or no active window.
            var settingsEditor = new VitSettingsEditor(mySettings, settingsHost, viewModel, channel, pluginClientToolSet) { Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive) };
            settingsEditor.Initialize();
            if (settingsEditor.ShowDialog() == true)
            {
                return new PluginSettings()
                {
                    generalSettings = new GeneralSettings(settingsEditor.Settings.GeneralSettings),
                    channelSpecificSettings = new ChannelSettings(settingsEditor.Settings.ChannelSettings)
                };
            }
            // Any dialog result other than true returns the settings object that came in.
            return settings;
        }

        public IScheduledReportSettingsControl CreateReportSettingsControl(IScheduledReportSettings reportSettings, IPluginClientToolSet pluginClientToolSet)
        {
            var settings = (reportSettings as PlateScheduledReportSettings) ?? PlateScheduledReportSettings.GetDefaultSettings();

            var viewModel = new ScheduledReportSettingsEditorVm();
            var scheduledReportCapability = new PlateScheduledReportCapability();
            var control = new ScheduledReportSettingsControl(viewModel, scheduledReportCapability);
            // The fixed id matches this class's Guid attribute and is also passed as the analyst
            // id, so group loading errors show the name that GetPluginNameById returns for that
            // id.
            var carContext = CarContext.Create(pluginClientToolSet, Guid.Empty, Guid.Parse("B102C212-4E53-3BA0-83A3-E761274BCBA9"));

            viewModel.Initialize(Guid.Parse("B102C212-4E53-3BA0-83A3-E761274BCBA9"), carContext, settings);
            // The control's constructor already set this same view model as DataContext;
            // Initialize runs before the control is returned, so the lists are filled by then.
            control.DataContext = viewModel;

            return control;
        }

        public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
        {
            return SettingsCloner.Clone<object>(channelSpecificSettings);
        }

        public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
        {
            return new List<VideoAnalystZone>();
        }

        public bool NeedFrameDecodingService()
        {
            return false;
        }
    }
}
