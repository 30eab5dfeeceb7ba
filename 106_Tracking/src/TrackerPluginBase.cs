/*
 * Runs the tracker analyst plugin's settings dialog for a channel and reports its alert zones.
 * SetSettings clones the incoming settings and builds a control from the subclass factory. While
 * that control is shown, the host's frames are forwarded to it through the shared
 * _settingsChannelControl field. Accepted edits are written back into the caller's object, which
 * is returned. GetZones turns each configured alert into a zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;

public abstract class AnalystClientBase : IVideoAnalystClient
{
    public const int MaxChannelCount = 5;

    /// <summary>
    /// Working copies from the clone, so the control edits them rather than the caller's objects
    /// until the dialog is accepted.
    /// </summary>
    protected ChannelSettings _channelSettings;
    protected GeneralSettings _generalSettings;
    /// <summary>
    /// Set only while SetSettings is showing the dialog; the frame handler checks it and drops
    /// frames that arrive outside that window.
    /// </summary>
    private ISettingsChannelControl _settingsChannelControl;

    protected abstract ISettingsChannelControl CreateSettingsControl();

    public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings)
    {
        var clonedSettings = ClonePluginSettings(settings);
        _channelSettings = (ChannelSettings) (clonedSettings.channelSpecificSettings);
        _generalSettings = (GeneralSettings) (clonedSettings.generalSettings);

        var pluginSettingsWindow = CreateSettingsControl();
        pluginSettingsWindow.Init(_channelSettings, _generalSettings);
        _settingsChannelControl = pluginSettingsWindow;

        settingsHost.SetFramesHandler(OnNewFrameCame_OnConfigurator);
        pluginSettingsWindow.ChannelSettingsChanged += WindowChannelSettingsChanged;
        pluginSettingsWindow.Closed += (sender, e) =>
                                           {
                                               if (pluginSettingsWindow.DialogResult == true)
                                               {
                                                   // Only an accepted dialog replaces the caller's
                                                   // settings; on cancel the original values come back
                                                   // unchanged.
                                                   settings.channelSpecificSettings = pluginSettingsWindow.Settings;
                                                   settings.generalSettings = pluginSettingsWindow.GeneralSettings;
                                               }
                                           };

        pluginSettingsWindow.ShowDialog();
        pluginSettingsWindow.ChannelSettingsChanged -= WindowChannelSettingsChanged;
        // Cleared after ShowDialog returns, so frames the host still delivers are ignored instead
        // of reaching a closed control.
        _settingsChannelControl = null;

        return settings;
    }

    private void WindowChannelSettingsChanged(ChannelSettings settings)
    {
    }

    private void TrackerRecognitionComplete(RecogResult res)
    {
        if (_settingsChannelControl != null)
            _settingsChannelControl.DrawRecogRes(res);
    }

    private void OnNewFrameCame_OnConfigurator(int width, int height, int offset, int stride, byte[] pixels, int bpp)
    {
        if (_settingsChannelControl == null) return;
        _settingsChannelControl.OnNewFrameCame(width, height, offset, stride, pixels, bpp);
    }

    public void Release()
    {
    }

    protected virtual PluginSettings ClonePluginSettings(PluginSettings settings)
    {
        // Fills missing sections on the caller's object itself before cloning, so the casts below
        // never see null; if Clone returns null, defaults are used instead.
        if (settings.generalSettings == null)
            settings.generalSettings = new GeneralSettings();

        if (settings.channelSpecificSettings == null)
            settings.channelSpecificSettings = new ChannelSettings();

        var newPluginSettings = new PluginSettings()
                                    {
                                        channelSpecificSettings = ((ChannelSettings)settings.channelSpecificSettings).Clone() ?? new ChannelSettings(),
                                        generalSettings = ((GeneralSettings)settings.generalSettings).Clone() ?? new GeneralSettings()
                                    };
        return newPluginSettings;
    }

    public List<VideoAnalystZone> GetZones(Object rawSettings)
    {
        List<VideoAnalystZone> videoAnalystZones = new List<VideoAnalystZone>();

        ChannelSettings channelSettings = rawSettings as ChannelSettings;
        // Input that is not ChannelSettings, or has no alerts, yields an empty list rather than
        // null.
        if (channelSettings == null || channelSettings.Alerts == null)
            return videoAnalystZones;

        // Each alert becomes one zone carrying its ProcessorGuid and Name, so three alerts give
        // three zones in alert order.
        videoAnalystZones.AddRange(channelSettings.Alerts.Select(alertSettings => new VideoAnalystZone(alertSettings.ProcessorGuid, alertSettings.Name)));
        return videoAnalystZones;
    }
}

[PluginGUILocalizedName("Tracker.Plugins.TrackerInternalPluginName")]
[PluginHasSettings]
[Guid("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0")]
public class TrackerAnalystClient : AnalystClientBase
{
    /// <summary>
    /// Supplies the control that SetSettings shows; this class's Guid attribute matches the
    /// visualizer id that TrackerPlugin registers.
    /// </summary>
    protected override ISettingsChannelControl CreateSettingsControl()
    {
        return new SettingsChannelControl();
    }
}
