/*
 * Gives the host settings editing, settings copying and a scheduled-report settings control for
 * the plugin. SetSettings takes the incoming channel and general settings, or defaults when either
 * is missing or of another type, and passes them to a modal settings window. It returns settings
 * built from the window only when the dialog is confirmed, and otherwise returns the settings it
 * was given. The client asks for no frame decoding service, and zone listing throws
 * NotSupportedException.
 */
using Gardalor;
using Gardalor.Analysis;
using Gardalor.ScheduledReports;
using PeopleCounting.Common;
using PeopleCounting3D.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;

[PluginHasSettings]
[PluginGUILocalizedName("Plugins.PeopleCounting3D.Pc3DPerseePluginName")]
[Guid("19E81851-F745-4F71-AE70-1D4B7BC3900B")]
internal sealed class PerseeAnalystClient : IVideoAnalystClient, IPluginSettingsProvider
{
    public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
    {
      PeopleCounting3D.Common.ChannelSpecificSettings channelSpecificSettings1 = settings.channelSpecificSettings as PeopleCounting3D.Common.ChannelSpecificSettings;
      PeopleCounting3D.Common.ChannelSpecificSettings channelSettings;
      // A null or differently typed channel settings object falls back to GetDefaultSettings
      // instead of failing the cast.
      if ((object) channelSpecificSettings1 != null)
        channelSettings = new PeopleCounting3D.Common.ChannelSpecificSettings(channelSpecificSettings1, false);
      else
        channelSettings = PeopleCounting3D.Common.ChannelSpecificSettings.GetDefaultSettings();
      PeopleCounting3D.Common.GeneralSettings generalSettings1 = settings.generalSettings as PeopleCounting3D.Common.GeneralSettings;
      PeopleCounting3D.Common.GeneralSettings generalSettings;
      // General settings follow the same rule: anything other than a GeneralSettings instance,
      // including null, yields defaults.
      if ((object) generalSettings1 != null)
        generalSettings = new PeopleCounting3D.Common.GeneralSettings(generalSettings1);
      else
        generalSettings = PeopleCounting3D.Common.GeneralSettings.GetDefaultSettings();
      PeopleCounting3DSettingsWindow settingsWindow = new PeopleCounting3DSettingsWindow(channel, channelSettings, generalSettings);
      // The owner is the running application's active window, or null when there is no current WPF
      // application or no window is active; SingleOrDefault throws if more than one window reports
      // active.
      settingsWindow.Owner = System.Windows.Application.Current == null ? null : System.Windows.Application.Current.Windows.OfType<Window>().SingleOrDefault<Window>(x => x.IsActive);
      bool? dialogResult = settingsWindow.ShowDialog();
      // Only an explicit true result builds a new PluginSettings; false or null returns the
      // settings argument as passed in.
      if (dialogResult == true)
        return new PluginSettings()
        {
          generalSettings = settingsWindow.GetGeneralSettings(),
          channelSpecificSettings = settingsWindow.GetChannelSettings()
        };
      return settings;
    }

    public bool NeedFrameDecodingService()
    {
      return false;
    }

    public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
    {
      return SettingsCloner.Clone<object>(channelSpecificSettings);
    }

    public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
      throw new NotSupportedException();
    }

    public IScheduledReportSettingsControl CreateReportSettingsControl(IScheduledReportSettings reportSettings, IPluginClientToolSet pluginClientToolSet)
    {
      // Report settings of any other type, including null, are replaced by the default
      // people-counting report settings before the control is built.
      return new ScheduledReportSettingsControl((IScheduledReportSettings) (reportSettings as PeopleCountingScheduledReportSettings ?? PeopleCountingScheduledReportSettings.GetDefaultSettings()));
    }
}
