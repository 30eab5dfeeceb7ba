/*
 * Client-side settings and zone handling for the activity monitoring analyst. SetSettings edits a
 * copy of a channel's settings in a modal dialog. GetChannelSpecificSettingsCopy clones settings
 * and gives their zones fresh ids. GetZones lists the configured zones by id and name, and
 * CreateReportSettingsControl supplies the scheduled report editor. The settings methods cast the
 * untyped settings object to ActivityMonitoringSettings.
 */
using System.Linq;

[PluginClientMarker]
[Gardalor.PluginHasSettingsAttribute]
[Gardalor.PluginGUILocalizedNameAttribute("Plugins.ActivityMonitoring.PluginName")]
[System.Runtime.InteropServices.Guid("C1E048A3-362B-4902-B588-51EA50A4B497")]
public class AnalystClient :
 Gardalor.Analysis.IVideoAnalystClient,
 IPluginSettingsHandler
{
    public Gardalor.PluginSettings SetSettings(System.Guid channel, Gardalor.Analysis.ISettingsHost settingsHost, Gardalor.PluginSettings settings, object decodingService, Gardalor.IPluginClientToolSet pluginClientToolSet)
    {
        // The dialog edits a copy, or defaults when the channel has none, so a cancelled dialog
        // leaves the incoming settings unchanged, and the else branch returns them as they are.
        ActivityMonitoring.Common.ActivityMonitoringSettings src = (ActivityMonitoring.Common.ActivityMonitoringSettings)settings.channelSpecificSettings;
        ActivityMonitoring.Common.ActivityMonitoringSettings csettings = src == null ? ActivityMonitoring.Common.ActivityMonitoringSettings.DefaultSettings() : new ActivityMonitoring.Common.ActivityMonitoringSettings(src);

        var viewModel = new ActivityMonitoring.GUI.AnalystSettingsViewModel(csettings, channel);
        // The dialog is owned by the application's active window, or has no owner when no window
        // is active or no application is running.
        using (var attributeWindow = new AnalystSettingsView(viewModel) { DataContext = viewModel, Owner = System.Windows.Application.Current?.Windows.OfType<System.Windows.Window>().SingleOrDefault(x => x.IsActive) })
        {
            if (attributeWindow.ShowDialog() == true)
            {
                // Confirmed edits produce a new PluginSettings that keeps the general settings and
                // replaces only the channel-specific part.
                return new Gardalor.PluginSettings { generalSettings = settings.generalSettings, channelSpecificSettings = viewModel.GetSettings() };
            }
            else
            {
                return settings;
            }
        }
    }

    public bool NeedFrameDecodingService()
    {
        return false;
    }

    public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
    {
        object st = BinarySerializer.DeepClone(channelSpecificSettings);
        ActivityMonitoring.Common.ActivityMonitoringSettings s = (ActivityMonitoring.Common.ActivityMonitoringSettings)st;
        // Each zone in the deep clone gets a new Guid, so the copy's zones never share ids with
        // the source. This matters because GetZones and the visualiser match zones by id.
        foreach (ActivityMonitoring.Common.MonitoringZone mz in s.MonitoringZones)
            mz.Id = System.Guid.NewGuid();

        return st;
    }

    public System.Collections.Generic.List<Gardalor.Analysis.VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
        System.Collections.Generic.List<Gardalor.Analysis.VideoAnalystZone> zones = new System.Collections.Generic.List<Gardalor.Analysis.VideoAnalystZone>();
        ActivityMonitoring.Common.ActivityMonitoringSettings settings = (ActivityMonitoring.Common.ActivityMonitoringSettings)channelSpecificSettings;
        // One host zone is made per monitoring zone, in list order; with no zones the result is an
        // empty list.
        for (int i = 0; i < settings.MonitoringZones.Count; i++)
        {
            zones.Add(new Gardalor.Analysis.VideoAnalystZone(settings.MonitoringZones[i].Id, settings.MonitoringZones[i].Name));
        }
        return zones;
    }

    public IControlableReportSettings CreateReportSettingsControl(Gardalor.ScheduledReports.IScheduledReportSettings reportSettings, Gardalor.IPluginClientToolSet pluginClientToolSet)
    {
        // A null or foreign settings object is replaced by a fresh default instance.
        ActivityMonitoring.Common.Report.ActivityMonitoringScheduledReportSettings settings = reportSettings as ActivityMonitoring.Common.Report.ActivityMonitoringScheduledReportSettings ?? new ActivityMonitoring.Common.Report.ActivityMonitoringScheduledReportSettings();
        return new ActivityScheduledReportSettingsControl(settings);
    }
}
