/*
 * Draws activity monitoring zones as labelled rectangles over one channel's live video. Initialize
 * copies the channel's analyst settings, adds a drawing visual to the host panel and registers a
 * checkable menu item. ProcessEvent turns each incoming zone event into an entry in objectsList
 * keyed by zone id, then redraws every stored zone. The menu toggle lives in the shared
 * VisualiserParams. Turning it off clears both the drawing and the list, so zones reappear only as
 * new events arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ActivityMonitoring.Client;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Themes;
using GUISDK.Controls;

/// <summary>
/// Выполняет отображения параметров Analyst-клиента.
/// </summary>
internal class Visualiser : PluginVisualiser
{
    public Visualiser(Guid channelId) : base(channelId) {}

    private readonly ZoneLabelLayout zoneGeometry = new ZoneLabelLayout();

    private readonly DrawingVisual drawingVisual = new DrawingVisual();

    protected IDrawingPanel drawingPanel;

    /// <summary>
    ///   Параметры детекции
    /// </summary>
    private ActivityMonitoring.Common.ActivityMonitoringSettings аналитическиеНастройки;
    /// <summary>
    /// Holds the zones seen in events so far, one per zone id. Their rectangles are stored as
    /// fractions of the panel and scaled on every Draw.
    /// </summary>
    private List<ActivityMonitoring.Common.MonitoringZone> objectsList;

    /// <summary>
    ///   Коэффициент размера области отображения
    /// </summary>
    private double realPanelHeight;

    /// <summary>
    ///   Коэффициент размера области отображения
    /// </summary>
    private double realPanelWidth;

    /// <summary>
    ///   Параметры визуализации детектирования
    /// </summary>
    private VisualiserParams visualiserParams;

    // Меню:
    private MenuAction showAnalystResultAction;
    private static readonly Guid PluginId = new Guid("C1E048A3-362B-4902-B588-51EA50A4B497");

    #region Methods

    public override DrawingVisual RenderVisual
    {
        get { return drawingVisual; }
    }

    public override void Initialize(Guid hostChannelId, Gardalor.IPluginClientToolSet initParams, Gardalor.GUI.IPluginVisualizerSet pluginVisualizerSet)
    {
        base.Initialize(hostChannelId, PluginClientToolset, pluginVisualizerSet);
        drawingPanel = pluginVisualizerSet.DrawingPanel;
        drawingPanel.AddVisual(drawingVisual);

        objectsList = new List<ActivityMonitoring.Common.MonitoringZone>();

        // The visualiser works on its own copy of the channel's settings, which it uses only to
        // look up zone names.
        var settings = initParams.ConfigReader.GetFullPluginSettingsForChannel(PluginId, hostChannelId).channelSpecificSettings;
        аналитическиеНастройки = new ActivityMonitoring.Common.ActivityMonitoringSettings((ActivityMonitoring.Common.ActivityMonitoringSettings)settings);

        var vp = pluginVisualizerSet.VisualizeParams;
        // When the host holds no params yet, defaults with the toggle on are created. This must
        // run before RegisterShowAnalystResultAction, which reads the toggle for the menu item's
        // initial checked state.
        if (vp.ParamsRef == null) vp.ParamsRef = VisualiserParams.Create();
        visualiserParams = (VisualiserParams)vp.ParamsRef;
        RegisterShowAnalystResultAction();
    }
    
    private void RegisterShowAnalystResultAction()
    {
        showAnalystResultAction = new MenuAction(3, int.MaxValue - 1, null)
        {
            IsPlugin = true,
            IsCheckable = true,
            Header = Localization.Strings.Plugins.ActivityMonitoring.ShowActiveZones,
            IsChecked = visualiserParams.IsShowAnalystResult,
            Command = new RelayCommand(OnShowActiveZonesButtonPress)
        };
        RegisterPluginMenuAction(showAnalystResultAction);
    }

    private void OnShowActiveZonesButtonPress(object obj)
    {
        // The toggle follows the menu item's checked state; switching it off wipes the drawing and
        // forgets all zones.
        visualiserParams.IsShowAnalystResult = ((MenuItem)showAnalystResultAction).IsChecked;
        if (!visualiserParams.IsShowAnalystResult)
            Clear();
    }

    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        // While the overlay is hidden, events are dropped entirely, so objectsList neither grows
        // nor goes stale in the background.
        if (!visualiserParams.IsShowAnalystResult)
            return;

        // The generic visualiser event carries its activity level in ZoneActivity, while the
        // inactive and active events imply theirs; any other event type is ignored.
        if (chEv is ActivityMonitoring.Common.ActivityMonitoringVisualisatorEvent)
        {
            var ev = (ActivityMonitoring.Common.ActivityMonitoringVisualisatorEvent)chEv;
            DrawObject(ev, (ActivityMonitoring.Common.Activity)ev.ZoneActivity);
        }
        else if (chEv is ActivityMonitoring.Common.ActivityMonitoringInactiveEvent)
        {
            var ev = (ActivityMonitoring.Common.ActivityMonitoringInactiveEvent)chEv;
            DrawObject(ev, ActivityMonitoring.Common.Activity.Inactive);
        }
        else if (chEv is ActivityMonitoring.Common.ActivityMonitoringActiveEvent)
        {
            var ev = (ActivityMonitoring.Common.ActivityMonitoringActiveEvent)chEv;
            DrawObject(ev, ActivityMonitoring.Common.Activity.Active);
        }

    }

    private void DrawObject(ActivityMonitoring.Common.ActivityMonitoringBaseEvent ev, ActivityMonitoring.Common.Activity activity)
    {
        AddObjectToList(ev.Rect, ev.ZoneId, activity);
        Draw();
    }

    private void Draw()
    {
        // Panel size is read on every redraw, so a resized panel rescales all zones. For example,
        // ZoneRect.X 0.25 on an 800-pixel-wide panel lands at x = 200.
        realPanelWidth = drawingPanel.PanelWidth;
        realPanelHeight = drawingPanel.PanelHeight;
        var metrics = zoneGeometry.GetRelative(realPanelWidth);
        // RenderOpen replaces the visual's previous content, so every call repaints the full zone
        // list. The finally block closes the context even if drawing throws.
        var rootDrawingContext = drawingVisual.RenderOpen();
        try
        {
            var b1 = StyleDictionary.OrangeBrush;
            var p1 = new Pen(b1, 1);

            var b2 = new SolidColorBrush(Colors.Red);
            var p2 = new Pen(b2, 1);

            var typeface = new Typeface(StyleDictionary.RegularFontFamily.Source);

            foreach (var mz in objectsList)
            {
                // Zones with a negative origin or an empty size are not drawn, but they stay in
                // the list.
                if (mz.ZoneRect.X >= 0 && mz.ZoneRect.Y >= 0 && mz.ZoneRect.Width > 0 && mz.ZoneRect.Height > 0)
                {
                    var pen = p1;
                    string label = "";
                    var b = b1;
                    var r = new Rect(mz.ZoneRect.X * realPanelWidth, mz.ZoneRect.Y * realPanelHeight, mz.ZoneRect.Width * realPanelWidth, mz.ZoneRect.Height * realPanelHeight);

                    // Active and LowActive zones keep the orange pen and text, and Inactive
                    // switches both to red. Any other state draws the rectangle with an empty
                    // label.
                    if (mz.ActivityState == ActivityMonitoring.Common.Activity.Active)
                        label = Localization.Strings.Plugins.ActivityMonitoring.ActiveZoneName + ": " + mz.Name;

                    if (mz.ActivityState == ActivityMonitoring.Common.Activity.LowActive)
                        label = Localization.Strings.Plugins.ActivityMonitoring.LowActiveZoneName + ": " + mz.Name;

                    if (mz.ActivityState == ActivityMonitoring.Common.Activity.Inactive)
                    {
                        label = Localization.Strings.Plugins.ActivityMonitoring.InactiveZoneName + ": " + mz.Name;
                        pen = p2;
                        b = b2;
                    }


                    rootDrawingContext.DrawRectangle(null, pen, r);

                    // Текст рисуем только если достаточно разрешения
                    if (zoneGeometry.NeedDrawZoneName(realPanelWidth))
                    {
                        var formattedText = new FormattedText(label, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, Math.Round(metrics), b);

                        Point drawTextStartPoint;
                        // Text goes inside the rectangle's bottom-left corner only when the box is
                        // over three text lines tall and wider than the text. Otherwise it goes
                        // above the box, or just below the bottom edge when it would start too
                        // close to the panel top. For example, Top 10 with metrics 12 gives 10 -
                        // 12 - 4 < 0, so the label goes below.
                        if (r.Height > formattedText.Height * 3 && r.Width > formattedText.Width + 2)
                        {
                            drawTextStartPoint = new Point(r.Left + 2, r.Bottom - metrics - 2);
                        }
                        else
                        {
                            drawTextStartPoint = new Point(r.Left, (r.Top - metrics - 4) > 0 ? r.Top - metrics - 2 : r.Bottom);
                        }

                        Rect textRect = new Rect(drawTextStartPoint.X - 2, drawTextStartPoint.Y, formattedText.Width + 2, formattedText.Height - 2);
                        // A new brush copies the dark colour, so setting Opacity does not touch
                        // the shared style brush.
                        SolidColorBrush br = new SolidColorBrush(StyleDictionary.DarkBrush.Color);
                        br.Opacity = StyleDictionary.ComponentOpacity;

                        rootDrawingContext.DrawRectangle(br, null, textRect);
                        rootDrawingContext.DrawText(formattedText, drawTextStartPoint);
                    }
                }
            }
        }
        finally
        {
            rootDrawingContext.Close();
        }
    }

    private void AddObjectToList(Rect i, Guid j, ActivityMonitoring.Common.Activity k)
    {
        bool found = false;
        // Every stored entry with this id is updated in place. The name is looked up only when the
        // id is first seen.
        foreach (var mz in objectsList.Where(x => x.Id.Equals(j)))
        {
            mz.ZoneRect = i;
            mz.ActivityState = k;
            found = true;
        }

        if (!found)
        {
            var z = new ActivityMonitoring.Common.MonitoringZone
            {
                ZoneRect = i,
                ActivityState = k,
                Id = j,
                Name = GetZoneNameByGuidFromSettings(j)
            };

            objectsList.Add(z);
        }
    }

    public override void Clear()
    {
        // Opening and closing a render context with nothing drawn empties the visual.
        drawingVisual.RenderOpen().Close();
        objectsList.Clear();

    }

    public override void OnActivated()
    {
        ((MenuItem)showAnalystResultAction).IsChecked = true;
        OnShowActiveZonesButtonPress(null);
    }

    private string GetZoneNameByGuidFromSettings(Guid zoneGuid)
    {
        string zoneName = Localization.Strings.BrirarelSDK.ZoneDefaultName;
        // The first settings zone with a matching id supplies the name; unknown ids fall back to
        // the localized default zone name.
        foreach (var mz in аналитическиеНастройки.MonitoringZones.Where(x => x.Id.Equals(zoneGuid)))
        {
            zoneName = mz.Name;
            return zoneName;
        }

        return zoneName;
    }

    #endregion

}
