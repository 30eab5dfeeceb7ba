/*
 * Settings-dialog side of people counting. ShowSettingsDialog builds a short-lived
 * PeopleCountingAnalyst configured for settings, feeds it camera frames and shows a modal settings
 * control that draws the analyst's cluster sizes and counts. On every frame,
 * OnNewFrameCame_OnConfigurator rebuilds the overlay from the control's current alert, so the
 * preview follows edits at once. _activeSettingsControl is set only while the dialog is open, and
 * the frame and forwarding handlers check it.
 */
using System.Linq;
using System.Windows;

using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;

[System.Runtime.InteropServices.Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C"),

    PluginHasSettings,
    PluginGUILocalizedName("Tracker.Plugins.PCCountingInternalPluginName")
]
public class PeopleCountingAnalystClient : BaseAnalystClient
{
    protected override ISettingsChannelControl CreateChannelControl()
    {
        return new SettingsChannelControlPC();
    }

    public override PluginSettings ShowSettingsDialog(System.Guid channelId, ISettingsHost settingsHost, PluginSettings settings, object context)
    {
        PluginSettings pluginSettings = settings;

        _settingsContext = (SettingsContext)context;

        PluginSettings res = this.EnsureDefaultAlerts(pluginSettings);
        _channelSettings = (ChannelSettings)res.channelSpecificSettings;
        _generalSettings = (GeneralSettings)res.generalSettings;

        // The analyst works on a cloned copy of the channel settings, while the control is
        // initialised with _channelSettings, which still points to the object before the clone.
        res.channelSpecificSettings = ((ChannelSettings)res.channelSpecificSettings).Clone();
        ChannelSettings tracerSettings = (ChannelSettings)res.channelSpecificSettings;

        if (tracerSettings.Alerts.Count == 0)
            tracerSettings.Alerts.Add(new AlertSettings(AlertType.PEOPLE_COUNTING));

        // The first alert of the preview analyst's settings is always switched to the Outscribed
        // counting method.
        tracerSettings.Alerts[0].PCMethod = PeopleCountingMethod.Outscribed;

        _analyst = new PeopleCountingAnalyst();
        _analyst.IsForSettings(true);
        _analyst.SetSettings(channelId, settingsHost, res);
        _analyst.SetRecalcChanged(true);
        if (_analyst != null)
        {
            _analyst.GetMotionDetector().AddFullFrameZone();

            _analyst.TrackResolveExEvent += base.TrackResultComplete;

            ((PeopleCountingAnalyst)_analyst).SubscribeFrameHandlers();

            ((PeopleCountingAnalyst)_analyst).ClusterSizeChanged += ForwardClusterSize;
            ((PeopleCountingAnalyst)_analyst).CountsChanged += ForwardCounts;
        }

        ISettingsChannelControl settingsControl = CreateChannelControl();

        var settingsWindow = settingsControl as Window;
        if (settingsWindow != null)
        {
            // The dialog is owned by the one active application window. SingleOrDefault yields
            // null when no window is active and throws when more than one reports active.
            settingsWindow.Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
        }
        settingsControl.Init(channelId, _channelSettings, _generalSettings);
        _activeSettingsControl = settingsControl;

        // Frames must be routed to this client before ShowDialog, because that call blocks until
        // the dialog closes.
        settingsHost.SetFramesHandler(new OnFrameReceivedHandler(this.OnNewFrameCame_OnConfigurator));

        settingsControl.ChannelSettingsChanged += base.WindowChannelSettingsChanged;
        settingsControl.Closed += OnSettingsControlClosed;
        settingsControl.ShowDialog();
        settingsControl.ChannelSettingsChanged -= base.WindowChannelSettingsChanged;

        _activeSettingsControl = null;
        _analyst.Dispose();

        // The caller gets back the original settings object. OnSettingsControlClosed copies the
        // edited settings into it only when the dialog ended with DialogResult true.
        return pluginSettings;

        void OnSettingsControlClosed(object sender, System.EventArgs e)
        {
            //в этом обработчике финальный вариант настроек, в котором указан DialogResult
            if (settingsControl.DialogResult.HasValue && settingsControl.DialogResult.Value)
            {
                pluginSettings.channelSpecificSettings = (ChannelSettings)settingsControl.Settings;
                pluginSettings.generalSettings = settingsControl.GeneralSettings;
            }
        }
    }

    protected override void OnNewFrameCame_OnConfigurator(
        int width,
        int height,
        int offset,
        int stride,
        byte[] pixels,
        int bpp)
    {
        if (_activeSettingsControl != null)
        {
            ChannelSettings settings = _activeSettingsControl.Settings;
            // Assumes the control's settings hold at least one alert, and that this alert has at
            // least two points, the begin and end of the in-count line; fewer throws.
            AlertSettings alert = settings.Alerts[0];

            Point inCountLineBegin = new Point(alert.Points[0].X, alert.Points[0].Y);
            Point inCountLineEnd = new Point(alert.Points[1].X, alert.Points[1].Y);
            Size objectSize = new Size(alert.ObjWidth_PC, alert.ObjHeight_PC);
            int opticalFlowSensitivity = ((PeopleCountingAnalyst)_analyst).Overlay.GetOpticalFlowSensitivity();
            // A new overlay is built on every frame from the latest edited values, so moving the
            // line or changing the object size shows on the next frame.
            PeopleCountingOverlay overlay = new PeopleCountingOverlay(
                inCountLineBegin,
                inCountLineEnd,
                objectSize,
                alert.IsFirstDirectionEnter_PeopleCounting,
                alert.FullFrameOpticalFlow,
                alert.OFSensitivity
            );

            ((PeopleCountingAnalyst)_analyst).Overlay = overlay;
        }

        // The overlay is replaced before the base handler receives the frame.
        base.OnNewFrameCame_OnConfigurator(width, height, offset, stride, pixels, bpp);
    }

    public void ForwardClusterSize(Size clusterSize)
    {
        if (_activeSettingsControl != null)
        {
            _activeSettingsControl.DrawClusterRes(clusterSize);
        }
    }

    public void ForwardCounts(int inCount, int outCount)
    {
        if (_activeSettingsControl != null)
        {
            _activeSettingsControl.DrawCountRes(inCount, outCount);
        }
    }
}
