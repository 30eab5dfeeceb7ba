/*
 * Draws the tracker's output over a video panel: a labelled rectangle per object, trajectory
 * polylines, the configured alert zones and lines, and red rectangles for recent alerts.
 * ProcessEvent is the entry point; resolve events update the trajectory list, alert events update
 * the alert list, and both trigger a throttled full redraw into the single DrawingVisual exposed
 * as RenderVisual. In live mode a one-shot timer is restarted after every redraw, so stale
 * trajectories and alerts are dropped even when no new events arrive. Until an active channel is
 * chosen, a thread-pool request for channel settings runs, and it shares its flags with the UI
 * side under _threadLocker. Checkable menu items switch each layer on or off and copy their state
 * into the persisted TrackerVisualizerParams.
 */
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using CommonTools.Algorithms.Tracking;
using GUISDK;
using GUISDK.Helpers;
using GUISDK.Controls;
using GUISDK.Plugins.Tracking;
using GUISDK.Themes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tracking.Client;
using Tracking.Common;
using TrackingCommon = Tracking.Common;
using TrackingEvents = Tracking.Common.Events;
using TrackingEventStatus = Tracking.Common.Events.StatusEvents;

/// <inheritdoc />
internal class TrackerVisualizer : PluginVisualiser
{
    #region Private Members

    /// <summary>
    /// Kept from Initialize so the thread-pool worker in GetSettingsFromServer can send its
    /// command.
    /// </summary>
    private IPluginClientToolSet _pluginClientToolSet;

    /// <summary>Массив траекторий</summary>
    private readonly List<Trajectory> _trajectories = new List<Trajectory>();
    /// <summary>Гуид активного канала</summary>
    private Guid _activeChannelId = Guid.Empty;
    /// <summary>Список зон</summary>
    private List<TrackingCommon.TrackingAlertZone> _alertZones;

    /// <summary>Запущен запрос настроек канала</summary>
    private bool _threadWorking = false;
    /// <summary>Получены данные от сервера</summary>
    private bool _serverDataReceived = false;
    /// <summary>Лимит времени на создание визуала</summary>
    private static readonly TimeSpan _drawTimeLimit = new TimeSpan(0, 0, 4);
    /// <summary>
    /// Minimum gap between two redraws: 0.25 s in live mode and zero in archive mode, set in
    /// Initialize.
    /// </summary>
    private TimeSpan _drawTimeSpan;

    private static readonly Pen AlertRectanglePen = new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 0, 0)), 2);
    /// <summary>Список тревог</summary>
    private readonly List<RecentAlert> _alerts;

    /// <summary>Меню. Треки</summary>
    private MenuAction _showTracks;
    /// <summary>Меню. Зоны</summary>
    private MenuAction _showZones;
    /// <summary>Меню. Объекты</summary>
    private MenuAction _showObjects;
    /// <summary>Меню. Предупреждения</summary>
    private MenuAction _showWarningMessages;

    /// <summary>Параметры для взуализации</summary>
    private TrackerVisualizerParams _trackerVisualizerParams;

    /// <summary>Время отрисовки</summary>
    private DateTime _drawTime;

    private readonly Timer _effectsHandler;
    private readonly NotificationPanel _controlsViewer;
    private readonly WarningViewModel _viewModel;

    /// <summary>
    /// The host shows this visual; every redraw replaces its whole content through RenderOpen.
    /// </summary>
    public override DrawingVisual RenderVisual => _trackerPanelVisual;

    private readonly DrawingVisual _trackerPanelVisual = new DrawingVisual();
    /// <summary>
    /// Guards _threadWorking, _serverDataReceived and _lastCommandTime, which both the UI side
    /// (CheckChannelType) and the thread-pool worker (GetSettingsFromServer) read and write.
    /// </summary>
    private readonly object _threadLocker = new object();
    /// <summary>
    /// Time when the last settings request finished, whether it succeeded or failed;
    /// CheckChannelType waits SwitchChanelInterval after it before sending again.
    /// </summary>
    private DateTime _lastCommandTime = DateTime.MinValue;

    private static readonly TimeSpan SwitchChanelInterval = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Below this width the notification panel is collapsed; at or above it the panel is shown
    /// PADDING_WIDTH narrower than its container.
    /// </summary>
    private const double MIN_CONTROLS_WIDTH = 370;
    private const double PADDING_WIDTH = 30;

    #endregion

    #region Constructor

    public TrackerVisualizer(Guid id) : base(id)
    {
        _trajectories = new List<Trajectory>();
        _activeChannelId = Guid.Empty;
        _alerts = new List<RecentAlert>();
        _controlsViewer = new NotificationPanel();
        _viewModel = new WarningViewModel();
        _controlsViewer.DataContext = _viewModel;

        var timerTimeSpan = _drawTimeLimit; //время жизни прямоугольника вокруг объекта со сработавшей зоной, если нет обновления данных с сервера
        // AutoReset is false, so the timer fires once per Start; RedrawElements restarts it after
        // each live draw, and because the timer's own handler calls RedrawElements, it keeps
        // firing every 4 s while live.
        _effectsHandler = new Timer(timerTimeSpan.TotalMilliseconds) {AutoReset = false};
        _effectsHandler.Elapsed += EffectsHandler_Elapsed;
    }
    #endregion

    #region Public Methods
    public override void Initialize(Guid id, IPluginClientToolSet tools, IPluginVisualizerSet vis)
    {
        base.Initialize(id, tools, vis);

        // When the host has no saved parameters yet, a default TrackerVisualizerParams is stored
        // back into it, so later changes made through the menu land in the host's object.
        var paramsRef = vis.VisualizeParams;
        if (paramsRef.ParamsRef == null)
        {
            paramsRef.ParamsRef = new TrackerVisualizerParams();
        }

        _trackerVisualizerParams = (TrackerVisualizerParams)paramsRef.ParamsRef;

        //Формирование эл-тов меню
        CreateMenuAction();

        _pluginClientToolSet = tools;

        var trackerPluginGuid = Guid.Parse("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0");
        var pluginSettings = PluginClientToolset.ConfigReader.GetFullPluginSettingsForChannel(trackerPluginGuid, id);
        var settings = pluginSettings.channelSpecificSettings as TrackingCommon.TrackingChannelSettings;
        // An empty or missing zone list is stored as null; DrawZones and DrawAlertEvents test for
        // null and draw no zones in that case.
        _alertZones = settings?.Alerts?.Count > 0 ? settings.Alerts : null;
        _drawTimeSpan = ArchiveMode ? TimeSpan.Zero : TimeSpan.FromSeconds(0.25);

        // The visual is added once here; later redraws only replace its content, not the visual
        // itself.
        DrawPanel.AddVisual(_trackerPanelVisual);

        ControlsContrainer.Children.Add(_controlsViewer);
        // Release removes this handler, so Initialize and Release must be called as a pair.
        ControlsContrainer.SizeChanged += ControlsContrainer_SizeChanged;

        //обнуление времени отрисовки
        _drawTime = DateTime.MinValue;
    }


    /// <inheritdoc />
    /// <summary>
    ///   Обработка входящих событий для плагина-визуализатора.
    /// </summary>
    /// <param name="channelId"></param>
    /// <param name="chEv">Событие из видеоканала</param>
    /// <param name="isAlarm">Тревожное событие</param>
    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        // Events without a channel id are ignored entirely, including for alert and warning
        // handling.
        if (channelId == Guid.Empty)
            return;

        // Once an active channel is set, CheckChannelType is no longer called; until then each
        // event may start or poll the settings request, and the first call for a channel always
        // returns false.
        if (_activeChannelId == Guid.Empty &&
            CheckChannelType(channelId))
        {
            _activeChannelId = channelId;
            RedrawElements();
        }

        // The handling below runs for every non-empty channel id, whether or not it matches
        // _activeChannelId.
        if (chEv is TrackingEvents.TrackResolveEvent)
        {
            _ProcessTrackResolveEvent((TrackingEvents.TrackResolveEvent) chEv);
            RedrawElements();
        }
        else if (chEv is TrackAlertEvent gtcEv)
        {
            UpdateAlertList(gtcEv);               
            RedrawElements();
        }
        else if (chEv is TrackingEventStatus.StatusEvent ev)
        {
            // Status events only update the warning panel and never redraw; while warnings are
            // switched off they are dropped, not queued.
            if (_trackerVisualizerParams.ShowWarningMessages)
            {
                _viewModel.UpdateWarnings(ev);
            }
        }
    }

    /// <inheritdoc />
    /// <summary>
    /// Очистка отрисовки на панели
    /// </summary>
    public override void Clear()
    {
        // Opening and closing a render context with nothing drawn leaves the visual empty.
        _trackerPanelVisual.RenderOpen().Close();
    }

    /// <inheritdoc />
    /// <summary>
    /// Метод освобождения ресурсов
    /// </summary>
    public override void Release()
    {
        // Unsubscribes before disposing the timer so a pending Elapsed cannot redraw into a
        // released panel.
        ControlsContrainer.SizeChanged -= ControlsContrainer_SizeChanged;
        _effectsHandler.Elapsed -= EffectsHandler_Elapsed;
        _effectsHandler.Dispose();
        base.Release();
    }
    #endregion

    #region Private Methods


    //обработка события  обновления параметров тревог
    private void UpdateAlertList(TrackAlertEvent ev)
    {
        // Alerts with the default type, and every alert in archive mode, are always appended;
        // other alerts are merged, so a second alert with the same zone, type and trajectory is
        // dropped while the first is still in the list (until DrawAlertEvents removes it as
        // expired).
        if (ev.AlertType == default(AlertType) || ArchiveMode)
        {
            _alerts.Add(new RecentAlert(ev));
            return;
        }

        if (_alerts.Any(a =>
                a.Event.AlertZoneID == ev.AlertZoneID && 
                a.Event.AlertType == ev.AlertType &&
                a.Event.TrajectoryId == ev.TrajectoryId))
        {//has same
            return;
        }

        _alerts.Add(new RecentAlert(ev));
    }

    /// <summary>
    /// Перерисовка траекторий с учетом лимита времени
    /// </summary>
    private void RedrawElements()
    {
        var currentTime = DateTime.Now;

        // Throttle: with a 0.25 s span, a draw at 10.00 s followed by an event at 10.10 s is
        // skipped (0.10 < 0.25), while one at 10.30 s draws. Skipped events still changed the
        // lists, so the next draw shows them. With a zero span the check is never true and every
        // call draws.
        if (currentTime - _drawTime < _drawTimeSpan)
            return;

        // Layer order matters: trajectories are drawn before RemoveOldTrajectories, so a
        // trajectory that just aged out still appears in this frame and is gone from the next;
        // alert zones come after plain zones so their highlight is drawn on top.
        using (DrawingContext dc = _trackerPanelVisual.RenderOpen())
        {
            DrawTrajectory(dc);
            DrawTracks(dc);
            RemoveOldTrajectories(_trajectories);
            DrawZones(dc);
            DrawAlertEvents(dc);
        }
        _drawTime = currentTime;

        if(ArchiveMode)
            return;

        //start the timer on fixed timespan to refresh the image in case data is not delivered/supplied
        _effectsHandler.Stop();
        _effectsHandler.Start();
    }
    //обработка клика по меню "показывать треки"
    private void ShowObjectsClicked(object sender)
    {
        // Copies the "tracks" menu item's state into IsDrawTracks; each handler maps exactly one
        // menu item to one parameter.
        _trackerVisualizerParams.IsDrawTracks = ((MenuItem) _showTracks).IsChecked;
    }

    //обработка клика по меню "показывать зоны"
    private void ShowAreasClicked(object sender)
    {
        _trackerVisualizerParams.IsDrawZones = ((MenuItem) _showZones).IsChecked;
    }

    //обработка клика по меню "показывать объекты"
    private void ShowTracksClicked(object sender)
    {
        _trackerVisualizerParams.IsDrawTrackRects = ((MenuItem) _showObjects).IsChecked;
    }

    //обработка клика по меню "показывать тревожные сообщения"
    private void ShowWarningMessagesClicked(object sender)
    {
        // Turning warnings off also clears the warnings already shown; turning them on shows only
        // warnings from status events that arrive afterwards.
        var isChecked = ((MenuItem)_showWarningMessages).IsChecked;
        _trackerVisualizerParams.ShowWarningMessages = isChecked;

        if (isChecked) return;

        _viewModel.ClearWarning();
    }

    /// <summary>
    /// Формирование элементов меню
    /// </summary>
    private void CreateMenuAction()
    {
        _showTracks = new MenuAction
        {
            IsCheckable = true,
            Header = Localization.Strings.Tracker.Visualisator.ShowTracks,
            IsChecked = _trackerVisualizerParams.IsDrawTracks,
            Command = new RelayCommand(ShowObjectsClicked)
        };

        _showZones = new MenuAction
        {
            IsCheckable = true,
            Header = Localization.Strings.Tracker.Visualisator.ShowZones,
            IsChecked = _trackerVisualizerParams.IsDrawZones,
            Command = new RelayCommand(ShowAreasClicked)
        };

        _showObjects = new MenuAction
        {
            IsCheckable = true,
            Header = Localization.Strings.Tracker.Visualisator.ShowObjects,
            IsChecked = _trackerVisualizerParams.IsDrawTrackRects,
            Command = new RelayCommand(ShowTracksClicked)
        };
        _showWarningMessages = new MenuAction()
        {
            IsCheckable = true,
            Header = Localization.Strings.Tracker.Visualisator.ShowWarningMessages,
            IsChecked = _trackerVisualizerParams.ShowWarningMessages,
            Command = new RelayCommand(ShowWarningMessagesClicked)
        };

        // Groups the four layer toggles under one plugin menu entry, in the order zones, tracks,
        // objects, warnings.
        var pluginMenuAction = new MenuAction(3, int.MaxValue - 1)
        {
            Header = Localization.Strings.Tracker.Visualisator.Tracking,
            IsPlugin = true
        };
        pluginMenuAction.Items.Add(_showZones);
        pluginMenuAction.Items.Add(_showTracks);
        pluginMenuAction.Items.Add(_showObjects);
        pluginMenuAction.Items.Add(_showWarningMessages);

        RegisterPluginMenuAction(pluginMenuAction);
    }

    /// <summary>
    /// Метод рисует линию между двумя нодами траектории
    /// </summary>
    /// <param name="drawingContext">Графический интерфейс</param>
    /// <param name="current">Текущая нода</param>
    /// <param name="next">Следующая нода</param>
    /// <param name="xMax">Ширина панели отрисовки</param>
    /// <param name="yMax">Высота панели отрисовки</param>
    /// <param name="pen">Ручка</param>
    private static void DrawLine(DrawingContext drawingContext, TrajectoryNode current, TrajectoryNode next, double xMax,
                                 double yMax, Pen pen)
    {
        // Both nodes are converted to panel coordinates with the same panel size, so the line
        // follows the panel when it is resized between redraws.
        var from = TrackerDrawingHelpers.ToInterfacePoint(current, xMax, yMax);
        var to = TrackerDrawingHelpers.ToInterfacePoint(next, xMax, yMax);

        drawingContext.DrawLine(pen, from, to);
    }

    /// <summary>
    /// Отрисовка объектов траекторий
    /// </summary>
    /// <param name="dc">Графический интерфейс</param>
    private void DrawTrajectory(DrawingContext dc)
    {
        // Reads the menu item itself rather than _trackerVisualizerParams, so the layer follows
        // the check box at once.
        if (!((MenuItem) _showObjects).IsChecked)
            return;

        var xMax = DrawPanel.PanelWidth;
        var yMax = DrawPanel.PanelHeight;
        foreach (var trajectory in _trajectories)
        {
            // Trajectories without nodes have nothing to place a rectangle on.
            if (trajectory.Nodes.Count == 0)
                continue;

            //проверка на наличие тригера в зоне объекта траектории
            if (_alerts.Any(a =>
                !a.IsExpired && a.Event.TrajectoryId == trajectory.Id))
                continue;

            //Название объекта
            var lastNode = trajectory.Nodes.Last(node => node.Data != null);
            var lastData = lastNode.Data as DetectionAndTrackingData;

            // A missing label, or data of another type, falls back to an empty name for the pen
            // and display-name lookup.
            var objectName = lastData?.RawLabel ?? string.Empty;

            var rect = TrackerDrawingHelpers.ToInterfaceRect(trajectory.Nodes.Last(), xMax, yMax);
            var pen = ObjectClassStyles.GetClassPen(objectName);

            dc.DrawRectangle(null, pen, rect);

            //добавление надписи
            var typeface = new Typeface(StyleDictionary.RegularFontFamily.Source);

            var label = new FormattedText(
                    ObjectClassStyles.GetClassDisplayName(objectName),
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight,
                    typeface,
                    20,
                    pen.Brush);

            // The 20-point label is placed 25 px above the rectangle's top-left corner; for a box
            // at y = 100 the text starts at y = 75.
            dc.DrawText(label, new Point(rect.X, rect.Y - 25));
        }
    }


    /// <summary>
    /// Отрисовка траекторий
    /// </summary>
    /// <param name="dc">Графический интерфейс</param>
    private void DrawTracks(DrawingContext dc)
    {
        if (!((MenuItem) _showTracks).IsChecked)
            return;

        var xMax = DrawPanel.PanelWidth;
        var yMax = DrawPanel.PanelHeight;
        foreach (var trajectory in _trajectories)
        {
            // A polyline needs at least two nodes; a single-node trajectory gets no track and no
            // end dot.
            if (trajectory.Nodes.Count < 2)
                continue;

            var trajectoryId = trajectory.Id;
            // The colour depends only on the trajectory id, so the same trajectory keeps its
            // colour across redraws.
            var colorTraectory = new SolidColorBrush(GetColorFromByteArray(trajectoryId));
            var pen = new Pen(colorTraectory, 2);
            // Connects each node to the next: n nodes give n − 1 segments, followed by a 3 px dot
            // at the newest node.
            for (var i = 0; i < trajectory.Nodes.Count - 1; i++)
            {
                DrawLine(dc, trajectory.Nodes[i], trajectory.Nodes[i + 1], xMax, yMax, pen);
            }

            var point = TrackerDrawingHelpers.ToInterfacePoint(trajectory.Nodes[trajectory.Nodes.Count - 1], xMax, yMax);
            dc.DrawEllipse(pen.Brush, pen, point, 3.0, 3.0);
        }
    }

    /// <summary>
    /// Удаление старых траекторий
    /// </summary>
    /// <param name="trajectories">Список траекторий</param>
    private static void RemoveOldTrajectories(List<Trajectory> trajectories)
    {
        var now = DateTime.Now;
        // A trajectory is dropped once its PrevDrawTime is more than 4 s old; one stamped at
        // 12:00:00 is removed by any call after 12:00:04.
        var oldAlerts = trajectories.Where(a => (a.PrevDrawTime + _drawTimeLimit) < now).ToList();
        foreach (var oldAlert in oldAlerts)
            trajectories.Remove(oldAlert);
    }

    /// <summary>
    /// Обработка события от трекера для визуального отображения на UI
    /// </summary>
    /// <param name="resolveEvent">Запись</param>
    private void _ProcessTrackResolveEvent(TrackingEvents.TrackResolveEvent resolveEvent)
    {
        var trajectory = resolveEvent.Trajectory;
        if (trajectory == null)
            return;

        // The trajectory is merged into _trajectories by TrackerDrawingHelpers; its PrevDrawTime
        // is then set to now, which RemoveOldTrajectories later compares against.
        TrackerDrawingHelpers.UpsertTrajectory(trajectory, _trajectories);
        trajectory.PrevDrawTime = DateTime.Now;
    }

    /// <summary>
    /// Метод рисует контур всей зоны детекции (для зоны типа ZONE)
    /// </summary>
    /// <param name="dc">Графический интерфейс</param>
    /// <param name="alertZone">Зона, котрую надо нарисовать</param>
    /// <param name="isAlert">Если зона была задета объектом. Зона рисуется красным</param>
    private void DrawAlertZone(DrawingContext dc, AlertZone alertZone, bool isAlert)
    {
        // Each edge is stroked twice, first with redPen and then with bluePen, both chosen by
        // isAlert.
        var redPen = TrackerDrawingHelpers.GetTrajectoryPen(isAlert, true);
        var bluePen = TrackerDrawingHelpers.GetTrajectoryPen(isAlert, false);

        var xMax = DrawPanel.PanelWidth;
        var yMax = DrawPanel.PanelHeight;

        // Starting from the last point closes the polygon: for points A, B, C the edges drawn are
        // C–A, A–B, B–C.
        var fromPoint = TrackerDrawingHelpers.ScalePoint(alertZone.Points[alertZone.Points.Count - 1], xMax, yMax);


        foreach (var nextPoint in alertZone.Points
            .Select(point => TrackerDrawingHelpers.ScalePoint(point, xMax, yMax)))
        {
            dc.DrawLine(redPen, fromPoint, nextPoint);
            dc.DrawLine(bluePen, fromPoint, nextPoint);
            fromPoint = nextPoint;
        }

    }

    /// <summary>
    /// Метод рисует стрелку, указывающею зону (для зоны типа LINE)
    /// </summary>
    /// <param name="dc">Графический интерфейс</param>
    /// <param name="alertZone">Зона, котрую надо нарисовать</param>
    /// <param name="isAlert">Если зона была задета объектом. Зона рисуется красным</param>                          
    private void DrawAlertLine(DrawingContext dc, AlertZone alertZone, bool isAlert)
    {
        // A line zone needs at least two points; only the first two are used and any further
        // points are ignored.
        if (!(alertZone?.Points != null && alertZone.Points.Count > 1))
            return;

        var redPen = TrackerDrawingHelpers.GetTrajectoryPen(isAlert, true);
        var bluePen = TrackerDrawingHelpers.GetTrajectoryPen(isAlert, false);

        var xMax = DrawPanel.PanelWidth;
        var yMax = DrawPanel.PanelHeight;

        var from = TrackerDrawingHelpers.ScalePoint(alertZone.Points[0], xMax, yMax);
        var to = TrackerDrawingHelpers.ScalePoint(alertZone.Points[1], xMax, yMax);

        dc.DrawLine(redPen, from, to);
        dc.DrawLine(bluePen, from, to);
        System.Windows.Point m1 = default(System.Windows.Point), m2 = default(System.Windows.Point), m3 = default(System.Windows.Point),
            m4 = default(System.Windows.Point), m5 = default(System.Windows.Point), m6 = default(System.Windows.Point);
        // The first arrow is drawn unless the direction is DirectionSecond, and the second unless
        // it is DirectionOne, so any other direction value gets both arrows.
        if (alertZone.Direction != AlertZoneDirection.DirectionSecond)
        {
            // GetArrowCrd fills m1–m6 through ref as three segments (m1–m2, m3–m4, m5–m6); the
            // bool picks the arrow, and the same variables are reused for the second call.
            DrawArrowHelper.GetArrowCrd(true, from.X, from.Y, to.X, to.Y, ref m1, ref m2, ref m3, ref m4, ref m5, ref m6);

            dc.DrawLine(redPen, m1, m2);
            dc.DrawLine(redPen, m3, m4);
            dc.DrawLine(redPen, m5, m6);

            dc.DrawLine(bluePen, m1, m2);
            dc.DrawLine(bluePen, m3, m4);
            dc.DrawLine(bluePen, m5, m6);
        }

        if (alertZone.Direction != AlertZoneDirection.DirectionOne)
        {
            DrawArrowHelper.GetArrowCrd(false, from.X, from.Y, to.X, to.Y, ref m1, ref m2, ref m3, ref m4, ref m5, ref m6);

            dc.DrawLine(redPen, m1, m2);
            dc.DrawLine(redPen, m3, m4);
            dc.DrawLine(redPen, m5, m6);

            dc.DrawLine(bluePen, m1, m2);
            dc.DrawLine(bluePen, m3, m4);
            dc.DrawLine(bluePen, m5, m6);
        }

    }

    private void DrawZones(DrawingContext dc)
    {
        // No configured zones means nothing to draw; a null list and an empty one are treated
        // alike because Initialize stores an empty list as null.
        if (_alertZones == null) return;
        if (!((MenuItem) _showZones).IsChecked)
            return;

        foreach (var alertZone in _alertZones)
            DrawZone(dc, alertZone, false);
    }

    /// <summary>
    /// метод рисует зону детекции
    /// </summary>
    /// <param name="dc">Графический интерфейс</param>
    /// <param name="alertZone">Зона</param>
    /// <param name="isAlert">Тревога по зоне</param>
    private void DrawZone(DrawingContext dc, AlertZone alertZone, bool isAlert)
    {
        // Null checks let DrawAlertEvents pass in a zone id that was not found in _alertZones.
        if (dc == null)
            return;

        if (alertZone == null)
            return;

        // IsZoneAlert selects the closed polygon; every other zone is drawn as a line with
        // direction arrows.
        if (alertZone.IsZoneAlert)
            DrawAlertZone(dc, alertZone, isAlert);
        else
            DrawAlertLine(dc, alertZone, isAlert);
    }

    /// <summary>
    /// метод рисует сработавшую зону детекции определенного цвета
    /// </summary>
    /// <param name="dc">Графический интерфейс</param>
    /// <param name="evnt">Сообщенгие о сработавшей зоне</param>
    private void DrawAlertEvent(DrawingContext dc, TrackAlertEvent evnt)
    {
        if (dc == null)
            return;

        double xMax = DrawPanel.PanelWidth;
        double yMax = DrawPanel.PanelHeight;

        // The event's coordinates are multiplied by the panel size; with XIface 0.25, WIface 0.1
        // and an 800 px wide panel the rectangle starts at x = 200 and is 80 px wide.
        double width = evnt.WIface * xMax;
        double height = evnt.HIface * yMax;
        double x = evnt.XIface * xMax;
        double y = evnt.YIface * yMax;

        var alertRectangle = new Rect(x, y, width, height);
        dc.DrawRectangle(null, AlertRectanglePen, alertRectangle);
    }

    /// <summary>
    /// Отрисовка сработавших зон и тревог, удаление устаревших тревог
    /// </summary>
    /// <param name="dc">Графический интерфейс</param>
    private void DrawAlertEvents(DrawingContext dc)
    {
        // The HashSet makes each alerted zone draw once, however many alerts refer to it.
        var alertZoneIds = new HashSet<Guid>(_alerts.Select(alert => alert.Event.AlertZoneID));
        foreach (var zoneId in alertZoneIds)
        {
            // A zone id that is not configured, or a null zone list, yields null, and DrawZone
            // then draws nothing.
            var alertZone = _alertZones?.SingleOrDefault(x => x.ZoneId == zoneId);
            DrawZone(dc, alertZone, true);
        }

        // Walks backwards so RemoveAt does not shift the elements that have not been visited yet.
        for (var i = _alerts.Count - 1; i >= 0; i--)
        {
            var alert = _alerts[i];
            // Expired alerts are removed only here, during a redraw; in live mode the 4 s timer
            // makes sure such a redraw happens even without new events.
            if (alert.IsExpired)
                _alerts.RemoveAt(i);
            else
                DrawAlertEvent(dc, alert.Event);
        }
    }
    #endregion

    /// <summary>
    /// Runs on a thread-pool thread queued by CheckChannelType; state is the TrackedIdentity built
    /// there.
    /// </summary>
    private void GetSettingsFromServer(object state)
    {
        try
        {
            var param = (TrackedIdentity)state;
            var dict = _pluginClientToolSet.SendChannelsCommand(new Guid("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0"), 
                param.trackIds, param.tag);

            lock (_threadLocker)
            {
                _lastCommandTime = DateTime.Now;
                // Both the success path and the catch below record the time and clear
                // _threadWorking, so CheckChannelType can always send again after
                // SwitchChanelInterval.
                _threadWorking = false;     // Несмотря на неправильную структуру, данную переменную надо выставлять именно при завершении потока, не в зависимости от результата его работы (было где-то сообщение об ошибке или нет).

                // An empty or null reply leaves _serverDataReceived false, so the channel is not
                // activated and a new request follows after the interval.
                if (dict == null || dict.Count == 0)     // словарь с ошибкой или с 0 элементов
                    return;

                var ownerData = dict[param.ownerId];
                if (ownerData == null)
                    return;

                // Set only when the reply has a non-null entry for the requesting channel;
                // CheckChannelType consumes this flag once.
                _serverDataReceived = true;
            }


        }
        catch (Exception e)
        {
            // Any exception is logged instead of escaping the thread-pool thread, and the same
            // bookkeeping as the success path is done.
            ErrorLog.DumpMessage(e, "TrackerVisualizator -> SendCommandGetChannelSettings");
            lock (_threadLocker)
            {
                _lastCommandTime = DateTime.Now;
                _threadWorking = false;
            }
        }
    }

    private bool CheckChannelType(Guid channelId)
    {
        bool threadWorking;
        bool serverDataReceived;
        DateTime lastCommandTime;
        // Takes a consistent snapshot of the three shared values under the lock, then decides
        // outside it.
        lock (_threadLocker)
        {
            threadWorking = _threadWorking;
            serverDataReceived = _serverDataReceived;
            lastCommandTime = _lastCommandTime;
        }

        // A request is still running: no answer yet and no second request.
        if (threadWorking)
            return false;

        // The flag is cleared before returning true, so one successful reply activates one channel
        // only once.
        if (serverDataReceived)
        {
            lock (_threadLocker)
            {
                _serverDataReceived = false;
            }
            return true;
        }

        // Waits 5 s after the last finished request. Example: a request sent at t = 0 that returns
        // an empty reply at t = 0.3 leaves events until t = 5.3 returning false, after which a new
        // request is sent.
        if (DateTime.Now < (lastCommandTime + SwitchChanelInterval))
            return false;

        var pGuids = new List<Guid>{ channelId };
        var command = new TrackingCommon.Command(Gardalor.Analysis.TrackerNS.CommandType.GetChannelSettings);
        var threadParam = new TrackedIdentity(pGuids, command, channelId);
        // _threadWorking is set before queuing, so the worker cannot clear it first; if queuing
        // fails, it is cleared again and the request is retried on the next event.
        lock (_threadLocker)
        {
            _threadWorking = true;
        }
        if (!System.Threading.ThreadPool.QueueUserWorkItem(GetSettingsFromServer, threadParam))
            lock (_threadLocker)
            {
                _threadWorking = false;
            }
        // Even after queuing the request this returns false; the channel becomes active on a later
        // event, after the worker has set _serverDataReceived.
        return false;
    }


    #region Private Classes

    private static Color GetColorFromByteArray(Guid value)
    {
        // The first four bytes of the GUID become one ARGB integer; its alpha byte is discarded
        // and alpha 200 is used instead, so an integer 0x11223344 gives R 0x22, G 0x33, B 0x44.
        var color = System.Drawing.Color.FromArgb(BitConverter.ToInt32(value.ToByteArray(), 0));
        return System.Windows.Media.Color.FromArgb(200, color.R, color.G, color.B);
    }
    #endregion

    private void ControlsContrainer_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var panel = (Panel)sender;
        if (panel == null)
            return;

        var destinationWidth = panel.ActualWidth;
        // For example, a 500 px container shows the panel 470 px wide at full height, while a 360
        // px container hides it.
        if (destinationWidth < MIN_CONTROLS_WIDTH)
        {
            _controlsViewer.Visibility = Visibility.Collapsed;
        }
        else
        {
            _controlsViewer.Visibility = Visibility.Visible;
            _controlsViewer.Height = panel.ActualHeight;

            _controlsViewer.Width = destinationWidth - PADDING_WIDTH;
        }
    }

    /// <summary>
    /// Обработка срабатывания таймера перерисовки
    /// </summary>
    private void EffectsHandler_Elapsed(object sender, ElapsedEventArgs e)
    {
        // Archive mode never starts the timer, but this check also stops a tick that was already
        // pending when the mode was in effect.
        if (ArchiveMode) return;
        
        // System.Timers.Timer raises Elapsed on a thread-pool thread, so the redraw is passed
        // through Invoking.InvokeIfRequired instead of being called directly.
        Invoking.InvokeIfRequired(Drawer_Elapsed);
    }
    /// <summary>
    /// Метод перерисовки данных с интервалом
    /// </summary>
    private void Drawer_Elapsed()
    {
        //clean the time and live points, redraw
        _drawTime = DateTime.MinValue;
        // Resetting _drawTime to DateTime.MinValue gets past the throttle in RedrawElements; old
        // trajectories are removed first so they do not appear in this redraw.
        RemoveOldTrajectories(_trajectories);
        RedrawElements();
    }

    protected override void ApplyDefaults()
    {
        // Only the three drawing layers are reset; the warning-message setting is left unchanged.
        _showTracks.IsChecked = true;
        _showZones.IsChecked = true;
        _showObjects.IsChecked = true;

        // Setting IsChecked in code does not run the menu commands, so the handlers are called
        // directly to copy the new states into _trackerVisualizerParams.
        ShowObjectsClicked(null);
        ShowAreasClicked(null);
        ShowTracksClicked(null);
    }
}
