/*
 * Draws queue-counter results over a live or archived video panel. Zones are first loaded from the
 * channel's stored settings and are then replaced by zone snapshots carried in visualization
 * events, while debug events supply head rectangles per zone. Each snapshot triggers a full redraw
 * of zone outlines, name-and-count labels and head boxes into one DrawingVisual. In archive mode,
 * alert events redraw only the alerted zone. A plug-in menu checkbox toggles ShowResults, which is
 * kept in the host's visualize-params object, and a container narrower than 370 px suspends
 * drawing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Gardalor;
using Localization;

using GUISDK;
using GUISDK.Helpers;
using GUISDK.Themes;

using QueueCounter.Client;
using QueueCounter.Common;
using QueueCounter.Common.Events;
using GUI = Gardalor.GUI;
using Strings = Localization.Strings;

namespace QueueCounter.Client
{
    /// <summary>
    /// Display options kept in the host's visualize-params slot. A new instance shows results and
    /// hides object contours.
    /// </summary>
    [Serializable, GardalorSerializable]
    internal sealed class VisualizerParams
    {
        public bool ShowResults { get; set; }
        public bool ShowObjContours { get; set; }

        public VisualizerParams()
        {
            ShowResults = true;
            ShowObjContours = false;
        }
    }
}

internal sealed class RealTimeVisualiser : GUI.PluginVisualiser
{
    private readonly DrawingVisual _visual;

    /// <summary>
    /// Latest head rectangles per zone Id from debug events. They are relative to the zone's
    /// RelRect, as DrawHeads scales them.
    /// </summary>
    private readonly Dictionary<Guid, IReadOnlyList<Rect>> _headsByZone;
    private readonly PanelGeometry _fontSizeCalculator;
    /// <summary>
    /// Zones by Id. Entries loaded from settings start with count 0, and each VisualizationEvent
    /// for the same Id overwrites its entry whole.
    /// </summary>
    private readonly Dictionary<Guid, ZoneInfo> _zones;
    private readonly WarningOverlay _warningOverlay;

    /// <summary>
    /// False while the container is narrower than 370 px; Redraw then returns without touching the
    /// visual.
    /// </summary>
    private bool _canDraw;
    private System.Globalization.CultureInfo _culture;

    private GUI.IDrawingPanel _drawingPanel;

    private GUI.MenuAction _showQueuesMenuItem;

    private VisualizerParams _visualizerParams;

    private bool _isActive;

    public RealTimeVisualiser(Guid id) : base(id)
    {
        _zones = new Dictionary<Guid, ZoneInfo>();
        _headsByZone = new Dictionary<Guid, IReadOnlyList<Rect>>();
        _visual = new DrawingVisual();
        _fontSizeCalculator = new PanelGeometry();
        _warningOverlay = new WarningOverlay();
        _canDraw = true;
    }

    public override DrawingVisual RenderVisual
    {
        get { return _visual; }
    }

    public override void Initialize(Guid channelId, IPluginClientToolSet plug, GUI.IPluginVisualizerSet host)
    {
        base.Initialize(channelId, plug, host);

        _drawingPanel = host.DrawingPanel;
        ControlsContrainer.Children.Add(_warningOverlay);

        _culture = LocalizationManager.Instance.CurrentLanguage;

        // ParamsRef is created on first use and then held by reference, so toggling ShowResults
        // writes straight into the host's params object.
        var visParams = host.VisualizeParams;
        if (visParams.ParamsRef == null) visParams.ParamsRef = new VisualizerParams();
        _visualizerParams = (VisualizerParams) visParams.ParamsRef;

        // CreateMenu reads _visualizerParams.ShowResults for the checkbox state, so it must run
        // after the params are resolved.
        CreateMenu();
        LoadZones(channelId);
        ControlsContrainer.SizeChanged += OnContainerSizeChanged;
    }

    private void LoadZones(Guid channelId)
    {
        Guid pluginId = Guid.Parse("35FC4843-AE5F-4954-8C38-B899224ED576");

        var settings = PluginClientToolset.ConfigReader.GetFullPluginSettingsForChannel(pluginId, channelId);

        // A channelSpecificSettings of another type, or null, leaves _zones empty until
        // VisualizationEvents arrive.
        if (settings.channelSpecificSettings is QueueCounter.Common.ChannelSpecificSettings channelSpecificSettings)
        {
            foreach (var z in channelSpecificSettings.DetectionZones)
            {
                // The indexer lets a repeated zone Id overwrite the earlier entry instead of
                // throwing.
                _zones[z.Id] = new ZoneInfo(
                    z.Id, z.Name, z.Contour.Points, 0, Rect.Empty);
            }
        }
    }

    public override void ProcessEvent(Guid channelId, Gardalor.RealTimeFrameProviding.RawEvent chEv, bool isAlarm)
    {
        // Heads are only stored here. They appear at the next Redraw, which comes from a
        // VisualizationEvent, the menu toggle, activation or a resize.
        if (chEv is DebugVisualizationEvent dbge)
            _headsByZone[dbge.Zone.Id] = dbge.Heads;

        if (chEv is VisualizationEvent vevent)
        {
            // The snapshot replaces the stored zone and also adds zones absent from the settings.
            _zones[vevent.Zone.Id] = vevent.Zone;

            Redraw();
        }

        // Each warning event overwrites the overlay text, and nothing in this class clears it
        // again.
        if (chEv is ModuleNotInstalledEvent) _warningOverlay.WarningText = $"{Strings.Plugins.NeuroLibFull}";
        if (chEv is NnEngineNotInitializedEvent) _warningOverlay.WarningText = $"{Strings.Plugins.QueueCounter.QueueCounterPluginName}{Environment.NewLine}{Strings.Plugins.NeuralNetworkError}";

        // The checks above still run for every event before archive mode filters for alerts.
        if (ArchiveMode)
        {
            var qevent = chEv as QueueCounter.Common.QueueCountAlertEvent;

            if (qevent == null) return;   //нам нужно только QueueCountAlertEvent из всех событий

            DrawAlert(qevent);
        }
    }

    private void DrawAlert(QueueCounter.Common.QueueCountAlertEvent e)
    {
        // FirstOrDefault yields null for a zone Id not loaded from the settings, and such an alert
        // is not drawn.
        var zone = _zones.Values.FirstOrDefault(t => t.Id == e.ZoneId);
        if (zone == null) return;
        // The copy carries the alert's count instead of the stored one and leaves _zones
        // unchanged.
        ZoneInfo zoneInf = new ZoneInfo(zone.Id, zone.Name, zone.PolygonPoints, e.CurrentCount, Rect.Empty);

        //рисуем зону
        Size s = new Size(_drawingPanel.PanelWidth, _drawingPanel.PanelHeight);
        // RenderOpen replaces the visual's whole content, so only this zone is shown, without
        // heads, until the next Redraw.
        using (DrawingContext dc = _visual.RenderOpen())
            DrawZones(dc, s, new List<ZoneInfo>() { zoneInf });
    }

    public void SetActive(bool mode)
    {
        _isActive = mode;
        Redraw();
    }

    public override void Clear()
    {
        // Opening and immediately closing a render context leaves the visual empty.
        _visual.RenderOpen().Close();
    }

    public override void Release()
    {
        ControlsContrainer.SizeChanged -= OnContainerSizeChanged;
        base.Release();
    }

    public override void OnActivated()
    {
        // Activation always turns results back on, whatever the stored ShowResults was, and
        // redraws through the toggle handler.
        _showQueuesMenuItem.IsChecked = true;
        OnShowQueuesToggled(null);
    }

    private void DrawHeads(DrawingContext dc, Size s)
    {
        if (!_visualizerParams.ShowResults) return;

        var headsBrush = new SolidColorBrush(Color.FromArgb(220, 0, 255, 50));
        var headsPen = new Pen(headsBrush, 3);

        foreach (var h in _headsByZone)
        {
            var heads = h.Value;
            // Heads for a zone that has no ZoneInfo yet are skipped.
            if (!_zones.TryGetValue(h.Key, out var zone)) continue;

            foreach (var head in heads)
            {
                var headRect = new Rect(head.TopLeft, head.Size);
                // Example: panel 1000x500, RelRect (0.2, 0.1, 0.5, 0.4), head (0.5, 0.25, 0.1,
                // 0.2) gives X = 200 + 1000*0.5*0.5 = 450, Y = 50 + 500*0.4*0.25 = 100, width
                // 0.1*500 = 50, height 0.2*200 = 40.
                var offsetX = s.Width * zone.RelRect.X;
                var offsetY = s.Height * zone.RelRect.Y;
                var scaleX = s.Width * zone.RelRect.Width * headRect.X;
                var scaleY = s.Height * zone.RelRect.Height * headRect.Y;
                headRect.X = offsetX + scaleX;
                headRect.Y = offsetY + scaleY;
                headRect.Width = headRect.Width * (s.Width * zone.RelRect.Width);
                headRect.Height = headRect.Height * (s.Height * zone.RelRect.Height);

                dc.DrawRectangle(null, headsPen, headRect);
            }
        }
    }

    private void Redraw()
    {
        if (!_canDraw) return;

        var s = new Size(_drawingPanel.PanelWidth, _drawingPanel.PanelHeight);

        // Zones are drawn before heads, so head boxes sit on top. When ShowResults is false, both
        // draw nothing and the visual is left empty.
        using (var dc = _visual.RenderOpen())
        {
            DrawZones(dc, s, _zones.Values);
            DrawHeads(dc, s);
        }
    }

    private void DrawZones(DrawingContext dc, Size s, IEnumerable<ZoneInfo> zones)
    {
        if (!_visualizerParams.ShowResults) return;

        Typeface typeface = new Typeface(StyleDictionary.RegularFontFamily.Source);

        var messagesBrush = new SolidColorBrush(StyleDictionary.WhiteBrush.Color);

        var zoneBoundsPen = new Pen(messagesBrush, 2.0);

        // The dashed orange pen is drawn over the solid white line on each edge, giving orange
        // dashes on a white outline.
        var highlightBoundsPen = new Pen(StyleDictionary.OrangeBrush, 2.0)
            {DashStyle = new DashStyle(new double[] {3, 5}, 0.0)};

        // Black whose alpha is ComponentOpacity scaled to a byte; for example, 0.5 gives
        // (byte)127.5 = 127.
        var textBackgroundColor =
            new SolidColorBrush(Color.FromArgb((byte) (StyleDictionary.ComponentOpacity * 255), 0, 0, 0));

        // The font size follows the panel width through PanelGeometry and is the same for every
        // zone in one pass.
        var bfs = _fontSizeCalculator.GetFontSize(s.Width);
        foreach (var z in zones)
        {
            var zoneName = z.Name;
            var zoneMessage = $"{Strings.Plugins.QueueCounter.GUI.PeopleCount} {z.CurrentCount}";

            // The label anchors at the vertex with the smallest X+Y, nearest the top-left. For
            // points (0.2,0.3), (0.6,0.1) and (0.5,0.7), the sums are 0.5, 0.7 and 1.2, so
            // (0.2,0.3) wins.
            var idealPoint = new Point(1, 1);
            var minCoordsSum = 2.0;
            // Points are panel fractions. The loop pairs the last vertex with the first so the
            // outline closes, and an empty polygon draws nothing and leaves the label at (1,1).
            for (int i = 1; i <= z.PolygonPoints.Count; i++)
            {
                var currPoint = z.PolygonPoints[i - 1];
                var nextPoint = i < z.PolygonPoints.Count ? z.PolygonPoints[i] : z.PolygonPoints[0];

                var fromX = currPoint.X * s.Width;
                var fromY = currPoint.Y * s.Height;
                var toX = nextPoint.X * s.Width;
                var toY = nextPoint.Y * s.Height;

                dc.DrawLine(zoneBoundsPen, new Point(fromX, fromY), new Point(toX, toY));
                dc.DrawLine(highlightBoundsPen, new Point(fromX, fromY), new Point(toX, toY));

                var sum = currPoint.X + currPoint.Y;
                if (sum < minCoordsSum)
                {
                    minCoordsSum = sum;
                    idealPoint = currPoint;
                }
            }

            // The label starts 5 px right of and 1 px below the anchor vertex, and the count line
            // goes directly under the name.
            var zoneNameRec = new Point(idealPoint.X * s.Width + 5, (idealPoint.Y * s.Height) + 1);

            var zoneNameText = new FormattedText(zoneName, _culture, FlowDirection.LeftToRight, typeface, bfs, messagesBrush);

            var zoneMessageRec = new Point(idealPoint.X * s.Width + 5, idealPoint.Y * s.Height + 1 + zoneNameText.Height);

            var zoneMessageText = new FormattedText(zoneMessage, _culture, FlowDirection.LeftToRight, typeface, bfs,  messagesBrush);

            var labelRect = new Rect(zoneNameRec.X, zoneNameRec.Y,
                (zoneNameText.Width > zoneMessageText.Width ? zoneNameText.Width : zoneMessageText.Width) + 6,  //6 - чтобы имя и количество влезли в прямоугольник (фон)
                zoneNameText.Height + 1 + zoneMessageText.Height);

            // The translucent background is drawn first so both text lines land on top of it.
            dc.DrawRectangle(textBackgroundColor, null, labelRect);

            dc.DrawText(zoneNameText, zoneNameRec);
            dc.DrawText(zoneMessageText, zoneMessageRec);
        }
    }

    private void OnShowQueuesToggled(object obj)
    {
        _visualizerParams.ShowResults = _showQueuesMenuItem.IsChecked;
        Redraw();
    }

    private void CreateMenu()
    {
        // The checkbox starts from the stored ShowResults, and its command reads IsChecked back in
        // OnShowQueuesToggled.
        _showQueuesMenuItem = new GUI.MenuAction(3, int.MaxValue - 1, null)
        {
            IsPlugin = true,
            IsCheckable = true,
            Header = Strings.Plugins.QueueCounter.ShowQueues,
            IsChecked = _visualizerParams.ShowResults,
            Command = new GUISDK.Controls.RelayCommand(OnShowQueuesToggled),
        };

        var pluginMain = new GUI.MenuAction(3, int.MaxValue - 1, null)
        {
            Header = Strings.Plugins.QueueCounter.QueueCounterPluginName,
            IsPlugin = true
        };

        pluginMain.Items.Add(_showQueuesMenuItem);

        RegisterPluginMenuAction(pluginMain);
    }

    private void OnContainerSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The cast throws for a sender that is not a Panel; the null check only covers a null
        // sender.
        var panel = (Panel) sender;
        if (panel == null) return;

        // Below 370 px wide, the overlay collapses and drawing stops, but the visual keeps
        // whatever was last drawn.
        if (panel.ActualWidth < 370)
        {
            _warningOverlay.Visibility = Visibility.Collapsed;
            _canDraw = false;
        }
        else
        {
            _canDraw = true;
            _warningOverlay.Visibility = Visibility.Visible;
            // The overlay spans the panel width and its height minus 30 px. Leaving the narrow
            // state triggers an immediate Redraw.
            _warningOverlay.Height = panel.ActualHeight - 30;
            _warningOverlay.Width = panel.ActualWidth;
            Redraw();
        }
    }
}
