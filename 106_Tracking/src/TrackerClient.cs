/*
 * Runs the tracker's modal settings dialog for one channel. SetSettings copies the incoming
 * settings and builds a tracker engine with zoom, motion detection and a full-frame zone. It
 * routes host frames and recognition results through the base class to the dialog, then blocks in
 * ShowDialog. The passed-in settings object is overwritten with the dialog's values only when the
 * dialog closes with a true result, and it is returned either way.
 */
using System;
using System.Linq;
using System.Windows;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;
using Gardalor;
using System.Runtime.InteropServices;

[PluginHasSettings()]
[Guid("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0")]
[PluginGUILocalizedName("Tracker.Plugins.TrackerInternalPluginName")]
public class TrackerClient : AnalystClientBase
{
    protected override ISettingsChannelControl CreateSettingsControl()
    {
        return new SettingsChannelControl();
    }

    public override PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService)
    {
        imageConverter = (DecodingService)decodingService;
        // The dialog edits these copies, so a cancelled dialog leaves the caller's settings
        // untouched.
        var finalSettings = CloneSettings(settings);

        _channelSettings = (ChannelSettings)finalSettings.channelSpecificSettings;
        _generalSettings = (GeneralSettings)finalSettings.generalSettings;

        _vAnal = new TrackerVideoAnalyst();
        _vAnal.EnableZoom(true);
        _vAnal.SetSettings(channel, settingsHost, settings);
        _vAnal.EnableMotionDetector(true);
        if (_vAnal != null)
        {
            ((MotionDetector)_vAnal.GetFrameProcessor()).AddFullFrameZone();
            _vAnal.SetRecognitionCompleteHandler(new TrackerCore.RecognitionCompleteHandler(TrackResultComplete));
        }

        ISettingsChannelControl newVideoAnalystSettings = CreateSettingsControl();
        var settingsWindow = newVideoAnalystSettings as Window;
        if (settingsWindow != null)
        {
            // The owner is null when there is no WPF application or no active window.
            settingsWindow.Owner = System.Windows.Application.Current?.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
        }

        newVideoAnalystSettings.Init(channel, _channelSettings, _generalSettings);
        // This must be assigned before the frames handler is registered, because the base frame
        // handler does nothing while the control is null.
        settingsControl = newVideoAnalystSettings;

        settingsHost.SetFramesHandler(OnNewFrameCame_OnConfigurator);
        newVideoAnalystSettings.ChannelSettingsChanged += WindowChannelSettingsChanged;
        // Closed runs before ShowDialog returns, so the write-back is complete by the time
        // settings is returned.
        newVideoAnalystSettings.Closed += (sender, args) =>
        {
            if (newVideoAnalystSettings.DialogResult == true)
            {
                settings.channelSpecificSettings = newVideoAnalystSettings.Settings;
                settings.generalSettings = newVideoAnalystSettings.GeneralSettings;
            }
        };
        newVideoAnalystSettings.ShowDialog();
        newVideoAnalystSettings.ChannelSettingsChanged -= WindowChannelSettingsChanged;

        // Clearing the control makes later frames and results no-ops before the engine is
        // uninitialized.
        settingsControl = null;

        _vAnal.Uninitialize();

        return settings;
    }
}
