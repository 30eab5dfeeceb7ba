/*
 * Shows the Biostar settings dialog and returns the plugin settings. Missing general or channel
 * sections are first filled with new defaults, and both are cast to their Biostar types. The
 * dialog is shown modally, owned by the active window. Cancelling returns the same settings
 * object, possibly with default sections added. Confirming replaces the general settings, and the
 * channel settings only when a connection was made.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Helpers;
using CalneTia.Settings;
using CalneTia.Settings.ChannelSettings;
using System.Windows;

namespace CalneTia
{
    [PluginGUILocalizedName("Plugins.Integration.Biostar2.PluginName")]
    [EventProcessorConfigurator("0538DFDB-F056-48B0-8F73-884E9165CB13")]
    [PluginHasSettings]
    class BiostarEventProcessorConfigurator : IEventProcessorConfigurator
    {
        public PluginSettings SetSettings(PluginSettings settings)
        {
            // Settings are changed in place here, so the defaults persist in the returned object
            // even if the dialog is cancelled.
            if (settings.generalSettings == null)
            {
                settings.generalSettings = new BiostarGeneralSettings();
            }

            if (settings.channelSpecificSettings == null)
            {
                settings.channelSpecificSettings = new BiostarChannelSettings();
            }

            // A section of any other type throws InvalidCastException here.
            var biostarGeneralSettings = (BiostarGeneralSettings)settings.generalSettings;
            var biostarChannelSettings = (BiostarChannelSettings)settings.channelSpecificSettings;

            var biostarSettingsViewModel = new BiostarSettingsViewModel(biostarGeneralSettings, biostarChannelSettings);

            var window = new BiostarSettingsWindow()
            {
                Owner = AncestorHelper.FindActiveWindow(),
                DataContext = biostarSettingsViewModel
            };

            var result = window.ShowDialog();

            // ShowDialog returns null or false when the window is closed without OK.
            if (result == null || result == false) return settings;

            settings.generalSettings = biostarSettingsViewModel.GeneralSettingsVm.GetCurrentSettings();

            // Without a successful connection no channel tree was loaded, so the stored channel
            // settings are kept rather than overwritten with an empty build.
            if (biostarSettingsViewModel.ChannelSettingsVm.IsConnected)
                settings.channelSpecificSettings = biostarSettingsViewModel.ChannelSettingsVm.BuildChannelSettings();

            return settings;
        }
    }
}
