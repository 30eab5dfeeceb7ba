/*
 * Client-side LannoNia plugin entry, identified by a fixed Guid and marked as having settings.
 * SetSettings opens a modal LannoNiaSettingsEditor seeded from the current plugin settings. It
 * returns new PluginSettings when the dialog is accepted and the original object otherwise.
 * CreateReportSettingsControl builds a scheduled report settings control whose view model gets a
 * CarContext for this plugin's Guid. The remaining members return fixed empty or false results, or
 * a copy of the channel settings.
 */
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Plugin.Cloud;
using Gardalor.ScheduledReports;

using AutoVPRSPlugin;

using PlateRecognition.Client;
using PlateRecognition.Client.Common;
using PlateRecognition.Common.Settings.LannoNia;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace PlateRecognition.Client.Configurator.LannoNiaSettingsEditor
{
    using PlateRecognition.Client.Configurator.ScheduledReports;

    [PluginGUILocalizedName("AutoVPRSPlugin.LannoniaFullPluginName")]
    [Guid("5E779E1C-6AC9-4561-A004-1F4B11760B31")]
    [PluginHasSettings]
    internal class LannoNiaClient : IVideoAnalystClient, IVideoAnalystCloudClient
    {
        #region IVideoAnalystClient implementation

        public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
        {
            // Missing channel settings, or settings of another type, fall back to a new default
            // LannoNiaChannelSettings.
            var dataContext = new SettingsEditorDataContext
            {
                ChannelSettings = settings.channelSpecificSettings as LannoNiaChannelSettings ?? new LannoNiaChannelSettings()
            };

            if (settings.generalSettings != null)
            {
                var generalSettings = settings.generalSettings as LannoNiaGeneralSettings;
                // The general country selection seeds the channel only when the channel has none,
                // so a per-channel selection wins. The dictionary is assigned, not copied, so
                // edits to it also reach the general settings object.
                if (generalSettings != null && dataContext.ChannelSettings.CheckedCountries == null)
                {
                    dataContext.ChannelSettings.CheckedCountries = generalSettings.CheckedCountries;
                }

                // If generalSettings is not a GeneralSettings, this assigns null and replaces the
                // default created by SettingsEditorDataContext.
                dataContext.GeneralSettings = settings.generalSettings as GeneralSettings;
            }

            var lannoNiaSettingsEditor = new LannoNiaSettingsEditor(dataContext, settingsHost, pluginClientToolSet, channel);
            // The owner is the currently active window, or null when there is no application or no
            // active window.
            lannoNiaSettingsEditor.Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);

            // Initialize must run before ShowDialog so the editor is populated when shown.
            lannoNiaSettingsEditor.Initialize();
            var result = lannoNiaSettingsEditor.ShowDialog();

            // Only an accepted dialog produces new settings; cancelling or closing returns the
            // passed settings object.
            if (result.HasValue && result == true)
            {
                var generalSettings = settings.generalSettings as LannoNiaGeneralSettings;
                // Existing LannoNia general settings are updated in place; otherwise a new
                // GeneralSettings is built from the editor.
                generalSettings?.UpdateFromGeneralSettings(lannoNiaSettingsEditor.Settings.GeneralSettings);
                // Channel settings are rebuilt from the editor through the copy constructor, so
                // the returned object is separate from the editor's.
                return new PluginSettings
                {
                    generalSettings = (object)generalSettings ?? new GeneralSettings(lannoNiaSettingsEditor.Settings.GeneralSettings),
                    channelSpecificSettings = new LannoNiaChannelSettings(lannoNiaSettingsEditor.Settings.ChannelSettings)
                };
            }

            return settings;
        }

        public void SetMaxCount(int count, int type)
        {
        }

        public IScheduledReportSettingsControl CreateReportSettingsControl(IScheduledReportSettings reportSettings, IPluginClientToolSet pluginClientToolSet)
        {
            // Report settings of any other type, or null, are replaced by the defaults.
            var settings = reportSettings as PlateScheduledReportSettings ?? PlateScheduledReportSettings.GetDefaultSettings();
            var capability = new PlateScheduledReportCapability();
            // The control is built with an empty parking zone list.
            var control = new ScheduledReportSettingsControl(new List<PlateRecognition.Settings.ParkingZoneSettings>(), capability);
            var settingsEditor = control.ViewModel;

            // Guid.Empty is passed as the channel, and the analyst id is this class's own Guid,
            // the same value as the Guid attribute above.
            var carContext = CarContext.Create(pluginClientToolSet, Guid.Empty, Guid.Parse("5E779E1C-6AC9-4561-A004-1F4B11760B31"));
            settingsEditor.Initialize(Guid.Parse("5E779E1C-6AC9-4561-A004-1F4B11760B31"), carContext, settings);

            control.DataContext = settingsEditor;
            return control;
        }

        /// <summary>
        /// No zones are reported for this plugin.
        /// </summary>
        public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
        {
            return new List<VideoAnalystZone>();
        }

        public bool NeedFrameDecodingService()
        {
            return false;
        }

        public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
        {
            return Helpers.SerializationHelper.DataContractClone(channelSpecificSettings);
        }

        #endregion
    }
}
