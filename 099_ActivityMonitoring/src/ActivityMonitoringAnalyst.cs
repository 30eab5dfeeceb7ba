/*
 * The analyst turns motion maps into a smoothed activity level for each configured zone, and the
 * visualiser draws those zones on the video panel. ProcessFrame sizes the zones to the motion map
 * and updates each zone's activity from the frame interval and the motion found in it. It then
 * emits a visualisation event every two seconds and a report event every minute, plus an active or
 * inactive event when a zone enters that state. The visualiser handles those events only while its
 * menu toggle is on, keeps its own zone list keyed by Id, and repaints all zones into one
 * DrawingVisual after each event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor;
using Gardalor.Analysis;
using ActivityMonitoring.Common;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using ActivityMonitoring;

[Guid("C1E048A3-362B-4902-B588-51EA50A4B497")]
[PluginHasSettings]
[PluginGUILocalizedName("Plugins.ActivityMonitoring.PluginName")]
public class ActivityMonitoringAnalyst : VideoAnalyst
{
    private List<MonitoringZone> _zones;

    /// <summary>
    /// Width and height of the last motion map seen. A width of zero means no map has arrived yet,
    /// and ProcessFrame returns early until one does.
    /// </summary>
    private int _mapWidth;

    private int _mapHeight;

    private static readonly TimeSpan ReportInterval = new TimeSpan(0, 0, 1, 0);

    /// <summary>
    /// Holds the timestamp of the previous frame, starting at default(DateTime). If the first frame
    /// already carries a map, its interval is huge, and UpdateAlpha clamps it to the maximum alpha
    /// of 0.5.
    /// </summary>
    private DateTime _lastFrameTime;

    private static readonly TimeSpan VisualisationInterval = new TimeSpan(0, 0, 0, 2);

    private DateTime _lastVisualisationTime;

    private DateTime _lastReportTime;

    /// <summary>
    /// This and _reportState are reset at the start of every processed frame, so they only mark
    /// which periodic events the current frame must emit.
    /// </summary>
    private EventState _visualisationState = EventState.Nothing;

    private EventState _reportState = EventState.Nothing;

    public override void Initialize(Guid i, IPluginAnalystToolSet j, PluginEnvironment k)
    {
        var l = (ActivityMonitoringSettings) k.pluginSettings.channelSpecificSettings;
        var m = new ActivityMonitoringSettings(l);
        _zones = m.MonitoringZones;
        // Backdating both timers by one minute makes the first processed frame pass both interval
        // checks, so zones are shown and reported at once.
        _lastReportTime = DateTime.Now.Subtract(TimeSpan.FromMinutes(1.0));
        _lastVisualisationTime = DateTime.Now.Subtract(TimeSpan.FromMinutes(1.0));
    }

    public override void ProcessFrame(ImageData i, MotionMap j, BackgroundImage k)
    {
        TimeSpan l;
        // InitZone runs on every zone only when the map size changes. A frame without a map keeps
        // the previous size and zone setup.
        if (j != null)
            if (_mapWidth != j.Width || _mapHeight != j.Height)
            {
                _mapWidth = j.Width;
                _mapHeight = j.Height;
                foreach (var p in _zones)
                    p.InitZone(j.Width, j.Height);
            }

        // The smoothing interval comes from frame timestamps, while the event throttling below
        // uses wall-clock time.
        l = i.Timestamp.Subtract(_lastFrameTime);
        _lastFrameTime = i.Timestamp;
        if (_mapWidth == 0)
            return;
        _visualisationState = EventState.Nothing;
        _reportState = EventState.Nothing;
        // The comparisons are strict. With frames every 40 ms, a visualisation event fires on the
        // first frame more than 2 s after the previous one.
        if (DateTime.Now.Subtract(_lastVisualisationTime) > VisualisationInterval)
        {
            _visualisationState = EventState.Generate;
            _lastVisualisationTime = DateTime.Now;
        }

        if (DateTime.Now.Subtract(_lastReportTime) > ReportInterval)
        {
            _reportState = EventState.GenerateAndSave;
            _lastReportTime = DateTime.Now;
        }

        foreach (var v in _zones)
        {
            // The state before the update is kept so that the active and inactive events are
            // raised only on a change into that state.
            var w = v.ActivityState;
            UpdateZone(v, l, j);
            if (_visualisationState == EventState.Generate)
            {
                var y = new ActivityMonitoringVisualisatorEvent(v.ZoneRect, v.Id, (int) v.ActivityState);
                GenerateEvent(y, false);
            }

            if (_reportState == EventState.GenerateAndSave)
            {
                var aa = new ActivityMonitoringReportEvent(v.Id, v.ActivityState);
                GenerateEvent(aa, false);
            }

            // LowActive raises no event of its own. Only the inactive event passes true to
            // GenerateEvent.
            switch (v.ActivityState)
            {
                case Activity.Active:
                    if (w == Activity.Active)
                        break;
                    var ac = new ActivityMonitoringActiveEvent(v.ZoneRect, v.Id);
                    GenerateEvent(ac, false);
                    break;
                case Activity.Inactive:
                    if (w == Activity.Inactive)
                        break;
                    var ae = new ActivityMonitoringInactiveEvent(v.ZoneRect, v.Id);
                    GenerateEvent(ae, true);
                    break;
            }
        }
    }

    public override void Dispose()
    {
    }

    public override PluginSettings ShowSettings(Guid i, ISettingsHost j, PluginSettings k)
    {
        // The dialog edits a settings object built from the incoming ones. If the dialog is not
        // accepted, that object is returned unchanged, together with the original general
        // settings.
        var l = new ActivityMonitoringSettings((ActivityMonitoringSettings) k.channelSpecificSettings);
        var m = new ActivityMonitoring.GUI.AnalystSettingsViewModel(l, i);
        using (var n = new AnalystSettingsView(m))
        {
            n.DataContext = m;
            // The owner is the single active window of the application, or null when there is no
            // application or no active window.
            n.Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
            n.ShowDialog();
            bool? p;
            if ((p = n.DialogResult) == true)
                l = m.GetSettings();
        }

        var s = new PluginSettings
        {
            generalSettings = k.generalSettings,
            channelSpecificSettings = l
        };
        return s;
    }

    public bool HasSettings()
    {
        return true;
    }

    private static void UpdateZone(MonitoringZone i, TimeSpan j, MotionMap k)
    {
        // Alpha is computed first because the blend below depends on this frame's interval.
        UpdateAlpha(j, i);
        if (k != null)
        {
            var m = MeasureMotion(k, i);
            // This is an exponential moving average of a 0/1 motion flag. With alpha 0.5, an
            // activity of 0 and motion present, the result is 0.5, which is Active.
            i.Activity = m * i.Alpha + i.Activity * (1.0 - i.Alpha);
        }
        else
        {
            // Without a motion map, activity decays toward zero exactly as it does when no motion
            // is measured.
            i.Activity *= 1.0 - i.Alpha;
        }

        i.ActivityState = GetActivityState(i.Activity);
    }

    private static void UpdateAlpha(TimeSpan i, MonitoringZone j)
    {
        // Alpha is the frame interval divided by InactiveTime, clamped to the range 0 to 0.5. A 40
        // ms interval with a 10 s InactiveTime gives 0.004. Timestamps going backwards give 0,
        // which freezes the activity value.
        var k = i.TotalSeconds / j.InactiveTime.TotalSeconds;
        if (k > 0.5) k = 0.5;
        if (k < 0.0) k = 0.0;
        j.Alpha = k;
    }

    private static double MeasureMotion(MotionMap i, MonitoringZone j)
    {
        var k = 0.0;
        // ZoneRect is relative, in the range 0 to 1, and is scaled to map pixels. For example, X
        // 0.25 and Width 0.5 on a 320-wide map give columns 80 up to, but not including, 240.
        var l = (int) Math.Round(j.ZoneRect.X * i.Width);
        var m = (int) Math.Round(j.ZoneRect.Y * i.Height);
        var n = (int) Math.Round((j.ZoneRect.X + j.ZoneRect.Width) * i.Width);
        var o = (int) Math.Round((j.ZoneRect.Y + j.ZoneRect.Height) * i.Height);
        for (var s = l; s < n; s++)
        for (var t = m; t < o; t++)
            if (j.pixelMap[t, s] > 0 && i.motionObjectMap[t, s] > 0)
                k += 1.0;
        var p = 0.0;
        // The bounding rectangle of each motion object is also tested against the zone mask. Its
        // coordinates index pixelMap directly, so they are taken as map pixels.
        foreach (var x in i.motionObjects)
        {
            var y = x.GetRect();
            var z = (int) Math.Round(y.Right);
            var ab = (int) Math.Round(y.Bottom);
            for (var ac = (int) Math.Round(y.X); ac < z; ac++)
            for (var ad = (int) Math.Round(y.Y); ad < ab; ad++)
                if (j.pixelMap[ad, ac] > 0)
                    p += 1.0;
        }

        double q;
        // The pixel counts only decide presence: any overlap yields 1, otherwise 0.
        if (k > 0.0 || p > 0.0)
            q = 1.0;
        else
            q = 0.0;
        return q;
    }

    private static Activity GetActivityState(double i)
    {
        Activity j;
        // Starting from 1 with alpha 0.5 and no motion, activity runs 0.5, 0.25, 0.125, 0.0625
        // (LowActive), 0.03125 (still LowActive) and then 0.0156 (Inactive). That is six such
        // frames to become inactive.
        if (i > 0.1)
            j = Activity.Active;
        else if (i > 0.03)
            j = Activity.LowActive;
        else
            j = Activity.Inactive;
        return j;
    }

    public List<VideoAnalystZone> GetZones(object i)
    {
        // Returns an empty list when the argument is not ActivityMonitoringSettings or has no
        // zones.
        var j = new List<VideoAnalystZone>();
        var k = i as ActivityMonitoringSettings;
        if (k?.MonitoringZones == null)
            return j;

        j.AddRange(from zone in k.MonitoringZones select new VideoAnalystZone(zone.Id, zone.Name));

        return j;
    }

    /// <summary>
    /// These values only choose which periodic events a frame builds. Both of those events are
    /// passed false when generated.
    /// </summary>
    private enum EventState
    {
        Nothing,
        Generate,
        GenerateAndSave
    }
}

internal class ActivityMonitoringVisualiser : PluginVisualiser
{
    /// <summary>
    /// Must equal the Guid on ActivityMonitoringAnalyst, because it is used to read that analyst's
    /// channel settings.
    /// </summary>
    private static readonly Guid AnalystId = new Guid("C1E048A3-362B-4902-B588-51EA50A4B497");

    private readonly ZoneLabelLayout _labelLayout = new ZoneLabelLayout();

    private readonly DrawingVisual _visual = new DrawingVisual();

    protected IDrawingPanel DrawingPanel;

    private ActivityMonitoringSettings _settings;
    /// <summary>
    /// Filled only from received events. The settings are used only to look up zone names.
    /// </summary>
    private List<MonitoringZone> _zones;

    private double _panelHeight;
    private double _panelWidth;

    private VisualiserParams _visualiserParams;

    private MenuAction _showZonesMenuAction;

    public ActivityMonitoringVisualiser(Guid i) : base(i)
    {
    }

    public override DrawingVisual RenderVisual
    {
        get { return _visual; }
    }

    public override void Initialize(Guid i, IPluginClientToolSet j, IPluginVisualizerSet k)
    {
        base.Initialize(i, j, k);
        DrawingPanel = k.DrawingPanel;
        DrawingPanel.AddVisual(_visual);
        _zones = new List<MonitoringZone>();
        var l = (ActivityMonitoringSettings) j.ConfigReader.GetFullPluginSettingsForChannel(AnalystId, i).channelSpecificSettings;
        _settings = new ActivityMonitoringSettings(l);
        var m = k.VisualizeParams;
        // The parameters object is created once and stored back, so the show flag is kept in the
        // visualiser set's VisualizeParams.
        if (m.ParamsRef == null)
            m.ParamsRef = VisualiserParams.Create();
        _visualiserParams = (VisualiserParams) m.ParamsRef;
        CreateMenu();
    }

    private void CreateMenu()
    {
        // The checkable item starts with the stored show flag, and toggling it runs
        // OnShowZonesToggled.
        _showZonesMenuAction = new MenuAction(3, int.MaxValue - 1, null)
        {
            IsPlugin = true,
            IsCheckable = true,
            Header = Localization.Strings.Plugins.ActivityMonitoring.ShowActiveZones,
            IsChecked = _visualiserParams.IsShowAnalystResult,
            Command = new GUISDK.Controls.RelayCommand(OnShowZonesToggled)
        };
        RegisterPluginMenuAction(_showZonesMenuAction);
    }

    private void OnShowZonesToggled(object i)
    {
        // The menu item's checked state becomes the flag that gates ProcessEvent. Turning it off
        // erases the drawing and forgets the zones.
        _visualiserParams.IsShowAnalystResult = ((MenuItem) _showZonesMenuAction).IsChecked;
        if (!_visualiserParams.IsShowAnalystResult)
            Clear();
    }

    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        if (!_visualiserParams.IsShowAnalystResult)
            return;
        // The visualisation event carries its own activity value. The active and inactive events
        // imply a fixed state.
        switch (chEv)
        {
            case ActivityMonitoringVisualisatorEvent _:
            {
                var k = (ActivityMonitoringVisualisatorEvent) chEv;
                HandleZoneEvent(k, (Activity) k.ZoneActivity);
                break;
            }
            case ActivityMonitoringInactiveEvent _:
            {
                var m = (ActivityMonitoringInactiveEvent) chEv;
                HandleZoneEvent(m, Activity.Inactive);
                break;
            }
            case ActivityMonitoringActiveEvent _:
            {
               var o = (ActivityMonitoringActiveEvent) chEv;
                HandleZoneEvent(o, Activity.Active);
                break;
            }
        }
    }

    private void HandleZoneEvent(ActivityMonitoringBaseEvent i, Activity j)
    {
        UpdateZone(i.Rect, i.ZoneId, j);
        Redraw();
    }

    private void Redraw()
    {
        _panelWidth = DrawingPanel.PanelWidth;
        _panelHeight = DrawingPanel.PanelHeight;
        // The label font size comes from the layout object relative to the panel width.
        var i = _labelLayout.GetRelative(_panelWidth);
        var j = _visual.RenderOpen();
        try
        {
            var k = GUISDK.Themes.StyleDictionary.OrangeBrush;
            var l = new Pen(k, 1.0);
            var m = new SolidColorBrush(Colors.Red);
            var n = new Pen(m, 1.0);
            var o = new Typeface(GUISDK.Themes.StyleDictionary.RegularFontFamily.Source);
            // Zones with a negative origin or a non-positive size are skipped.
            foreach (var q in _zones)
                if (q.ZoneRect.X >= 0.0 && q.ZoneRect.Y >= 0.0 && q.ZoneRect.Width > 0.0 && q.ZoneRect.Height > 0.0)
            {
                var t = l;
                // The label stays empty for any other state. Inactive zones get the red pen and
                // red text, while all other zones use orange.
                var u = "";
                var v = k;
                var w = new Rect(q.ZoneRect.X * _panelWidth, q.ZoneRect.Y * _panelHeight, q.ZoneRect.Width * _panelWidth, q.ZoneRect.Height * _panelHeight);
                if (q.ActivityState == Activity.Active)
                    u = Localization.Strings.Plugins.ActivityMonitoring.ActiveZoneName + ": " + q.Name;
                if (q.ActivityState == Activity.LowActive)
                    u = Localization.Strings.Plugins.ActivityMonitoring.LowActiveZoneName + ": " + q.Name;
                if (q.ActivityState == Activity.Inactive)
                {
                    u = Localization.Strings.Plugins.ActivityMonitoring.InactiveZoneName + ": " + q.Name;
                    t = n;
                    v = m;
                }

                j.DrawRectangle(null, t, w);
                if (_labelLayout.NeedDrawZoneName(_panelWidth))
                {
                    var ab = new FormattedText(u, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, o, Math.Round(i), v);
                    Point ac;
                    // The label goes inside the zone's bottom-left corner when the zone is taller
                    // than three text heights and wider than the text. Otherwise it goes above the
                    // zone, or at the zone's bottom edge when there is no room above.
                    if (w.Height > ab.Height * 3.0 && w.Width > ab.Width + 2.0)
                    {
                        ac = new Point(w.Left + 2.0, w.Bottom - i - 2.0);
                    }
                    else
                    {
                        ac = new Point(w.Left, w.Top - i - 4.0 > 0.0 ? w.Top - i - 2.0 : w.Bottom);
                    }

                    // A translucent dark rectangle is drawn behind the text so that it stays
                    // readable over video.
                    var ad = new Rect(ac.X - 2.0, ac.Y, ab.Width + 2.0, ab.Height - 2.0);
                    var ae = new SolidColorBrush(GUISDK.Themes.StyleDictionary.DarkBrush.Color);
                    ae.Opacity = GUISDK.Themes.StyleDictionary.ComponentOpacity;
                    j.DrawRectangle(ae, null, ad);
                    j.DrawText(ab, ac);
                }
            }
        }
        finally
        {
            // Closing in finally commits whatever was drawn, even if drawing fails midway.
            j.Close();
        }
    }

    private void UpdateZone(Rect i, Guid j, Activity k)
    {
        var m = false;
        // Every zone with a matching Id takes the event's rectangle and state. An unknown Id adds
        // a new zone named from the settings.
        foreach (var p in _zones.Where(zone => zone.Id.Equals(j)))
        {
            p.ZoneRect = i;
            p.ActivityState = k;
            m = true;
        }

        if (!m)
        {
            var q = new MonitoringZone
            {
                ZoneRect = i,
                ActivityState = k,
                Id = j,
                Name = GetZoneName(j)
            };
            _zones.Add(q);
        }
    }

    public override void Clear()
    {
        // Opening and closing the render context with nothing drawn empties the visual. Clearing
        // the list means zones reappear only as new events arrive.
        _visual.RenderOpen().Close();
        _zones.Clear();
    }

    public override void OnActivated()
    {
        ((MenuItem) _showZonesMenuAction).IsChecked = true;
        OnShowZonesToggled(null);
    }

    private string GetZoneName(Guid i)
    {
        var k = Localization.Strings.BrirarelSDK.ZoneDefaultName;
        // Returns the name of the first settings zone with this Id, or the localized default name
        // when none matches.
        foreach (var n in _settings.MonitoringZones.Where(zone => zone.Id.Equals(i)))
        {
            k = n.Name;
            return k;
        }

        return k;
    }
}
