/*
 * Connects the tracking analyst to the host's settings and zone model. SetSettings seeds a view
 * model from the saved channel settings, or defaults when none exist, shows it in a modal window
 * and returns new settings only on confirmation. GetZones turns each configured alert into an
 * analyst zone. The class GUID is the channel type that TrackingPlugin registers its visualizer
 * for.
 */
using System.Linq;

[AnalystPlugin]
[Gardalor.PluginGUILocalizedNameAttribute("Tracker.Plugins.TrackerInternalPluginName")]
[Gardalor.Analysis.RequiredBaseAnalystAttribute("8D265EBF-BE7A-4370-A131-4EDEB60E12C3")]
[Gardalor.PluginHasRequiredSettingsAttribute()]
[Gardalor.PluginHasSettingsAttribute()]
[System.Runtime.InteropServices.GuidAttribute("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0")]
internal class TrackingAnalystClient : Gardalor.Analysis.IVideoAnalystClient
{
    public Gardalor.PluginSettings SetSettings(System.Guid channelId, Gardalor.Analysis.ISettingsHost settingsHost, Gardalor.PluginSettings settings, object decodingService, Gardalor.IPluginClientToolSet pluginClientToolSet)
    {
        // A null value stays null and falls back to defaults; a value of any other type makes the
        // cast throw.
        var savedSettings = (Tracking.Common.TrackingChannelSettings)settings.channelSpecificSettings;
        var channelSettings = savedSettings ?? Tracking.Common.TrackingChannelSettings.GetDefaultSettings();

        var settingsViewModel = new Tracking.Client.ChannelSettingsViewModel(channelId, channelSettings);
        var settingsWindow = new TrackingSettingsWindow(channelId, settingsViewModel, settingsHost);

        // Owns the dialog by the single active window, or by nothing when no WPF Application
        // exists or no window is active.
        settingsWindow.Owner = System.Windows.Application.Current == null ? null : 
            System.Windows.Application.Current.Windows.OfType<System.Windows.Window>().SingleOrDefault(x => x.IsActive);
        settingsWindow.DataContext = settingsViewModel;

        // ShowDialog returns a nullable bool, so a cancelled or closed window (false or null)
        // returns the caller's original settings object unchanged.
        return settingsWindow.ShowDialog() == true ? new Gardalor.PluginSettings {channelSpecificSettings = settingsViewModel.ToChannelSettings()} : settings;
    }
    public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
    {
        return Gardalor.SettingsCloner.Clone<object>(channelSpecificSettings);
    }

    public bool NeedFrameDecodingService()
    {
        return false;
    }

    public System.Collections.Generic.List<Gardalor.Analysis.VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
        var zones = new System.Collections.Generic.List<Gardalor.Analysis.VideoAnalystZone>();

        var trackingSpecific = channelSpecificSettings as Tracking.Common.TrackingChannelSettings;
        // Settings of another type, null settings or a null alert list give an empty list, never
        // null.
        if (trackingSpecific == null || trackingSpecific.Alerts == null) return zones;

        // One zone per alert, in alert order, carrying its ZoneId and Name.
        zones.AddRange(trackingSpecific.Alerts.Select(alertZone => new Gardalor.Analysis.VideoAnalystZone((alertZone).ZoneId, (alertZone).Name)));

        return zones;
    }
}
