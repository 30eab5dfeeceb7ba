/*
 * Plugin client for the configurator: it opens the modal settings window for a channel and builds
 * the scheduled report settings control. It also copies channel settings and lists zones for the
 * host. SetSettings falls back to defaults for missing settings and returns new settings only when
 * the dialog is accepted. The report control gets its parking zones from the general settings
 * stored under this class's own GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Util;
using GUISDK.Helpers;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Configurator.VitSettingsEditor.DirectionEditor;
using PlateRecognition.Settings;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
    using PlateRecognition.Client.Configurator.ScheduledReports;

    [Gardalor.PluginGUILocalizedName("AutoVPRSPlugin.VitFullPluginName")]
    [Gardalor.PluginHasSettings]
    [Gardalor.PluginHasRequiredSettings]
    [System.Runtime.InteropServices.Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9")]
    class VitClient : Gardalor.Analysis.IVideoAnalystClient, IScheduledReportsAnalyst, Gardalor.Analysis.VideoAnalysts.IGeneralZonesAnalyst
    {
        public Gardalor.PluginSettings SetSettings(
            Guid channelId,
            Gardalor.Analysis.ISettingsHost settingsHost,
            Gardalor.PluginSettings settings,
            object decodingService,
            Gardalor.IPluginClientToolSet pluginClientToolSet)
        {
            // The as-casts make a null or differently typed settings object yield defaults instead
            // of throwing.
            var channelSettings = settings.channelSpecificSettings as ChannelSettings ?? ChannelSettings.Default();
            var generalSettings = settings.generalSettings as GeneralSettings ?? GeneralSettings.GetDefaultSettings();
            var viewModel = new VitSettingsVm(settingsHost, channelId, pluginClientToolSet, generalSettings, channelSettings);
            viewModel.Initialize();

            // Owner is the active application window, or null when none is active or
            // Application.Current is null.
            var wnd = new VitSettingsWindow
			{
                Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive),
                DataContext = viewModel,
				SizeToContent = SizeToContent.WidthAndHeight
			};
            // The import handler is attached only while the dialog is open and is detached as soon
            // as ShowDialog returns.
            viewModel.SettingsImported += wnd.OnContextSettingsImported;

            var result = wnd.ShowDialog();
            viewModel.SettingsImported -= wnd.OnContextSettingsImported;
			// On cancel ShowDialog returns false or null, and the incoming settings object is
			// returned unchanged.
			if (result == true)
			{
			    settings = new Gardalor.PluginSettings
			    {
			        generalSettings = viewModel.GetGeneralSettings(),
			        channelSpecificSettings = viewModel.GetChannelSettings()
			    };
			}

            return settings;
        }

        public BasicScheduledReportSettingsControl CreateReportSettingsControl(Gardalor.ScheduledReports.IScheduledReportSettings reportSettings, Gardalor.IPluginClientToolSet pluginClientToolSet)
        {
            var plateReportSettings = reportSettings as PlateScheduledReportSettings
                ?? PlateScheduledReportSettings.GetDefaultSettings();

            // Reads the general settings saved under the same GUID as this class's Guid attribute;
            // if they are absent or of another type, the parking zone list is empty.
            var generalSettings = pluginClientToolSet.ConfigReader.FindGeneralPluginSettings(Guid.Parse("B102C212-4E53-3BA0-83A3-E761274BCBA9")) as GeneralSettings;
            var parkingZonesList = generalSettings?.ParkingZones ?? new List<ParkingZoneSettings>();

            var plateScheduledReportCapability = new PlateScheduledReportCapability();
            var reportPresentationControl = new ScheduledReportSettingsControl(parkingZonesList, plateScheduledReportCapability);
            var reportSettingsEditorVm = reportPresentationControl.ViewModel;
            // The content type is copied onto the shared capability before notifying, so
            // CapabilityChanged listeners see the new value.
            reportSettingsEditorVm.SelectedScheduledReportContentTypeChanged += () =>
            {
                plateScheduledReportCapability.ScheduledReportContentType = reportSettingsEditorVm.SelectedScheduledReportContentType;
                reportPresentationControl.NotifyCapabilityChanged();
            };
            var carContext = CarContext.Create(pluginClientToolSet, Guid.Empty, Guid.Parse("B102C212-4E53-3BA0-83A3-E761274BCBA9"));
            reportSettingsEditorVm.Initialize(Guid.Parse("B102C212-4E53-3BA0-83A3-E761274BCBA9"), carContext, plateReportSettings);
            // Sets the same view model that the control's constructor already made its
            // DataContext.
            reportPresentationControl.DataContext = reportSettingsEditorVm;
            return reportPresentationControl;
        }

        public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
        {
            return DeepCopyExtension.DeepOriginalCopy(channelSpecificSettings);
        }

        public List<Gardalor.Analysis.VideoAnalystZone> GetZones(object channelSpecificSettings)
        {
            return new List<Gardalor.Analysis.VideoAnalystZone>();
        }

        public bool NeedFrameDecodingService()
        {
            return false;
        }

        public List<Gardalor.Analysis.VideoAnalystZone> GetGeneralZones(object generalSettings)
        {
            var ret = new List<Gardalor.Analysis.VideoAnalystZone>();
            var settings = generalSettings as GeneralSettings;
            // A null input, a non-GeneralSettings input and a null zone list all give an empty
            // list.
            if (settings?.ParkingZones == null)
                return ret;

            foreach (var parkingZone in settings.ParkingZones)
            {
                // Each parking zone becomes one zone with the same id and name, in list order.
                var generalZone = new Gardalor.Analysis.VideoAnalystZone(parkingZone.ZoneId, parkingZone.ZoneName);
                ret.Add(generalZone);
            }

            return ret;
        }
    }
}
