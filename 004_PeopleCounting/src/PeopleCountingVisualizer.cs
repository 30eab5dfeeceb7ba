/*
 * Draws people-counting lines and object trajectories onto a drawing visual and shows in/out
 * counters, zone counts and a low-FPS warning in a WPF view. Initialize reads the visual
 * parameters and channel settings, builds the plugin menu and attaches the view. ProcessEvent is
 * the entry point for each event. It starts a background settings fetch if needed, routes the
 * event by type to the counters, zones, trajectory list or FPS warning, and then calls Render.
 * Render redraws at most every 0.25 s (on every call in archive mode), drawing the alert lines,
 * then the trajectories, then dropping trajectories not updated for four seconds. The settings
 * request state is shared between the event thread and a thread-pool callback and is guarded by
 * _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;
using CommonTools.Algorithms.Tracking;
using PeopleCounting.Client;
using PeopleCounting.Common;
using GUISDK.Plugins.Tracking;
using Gardalor;
using GUISDK.Themes;
using System.Windows;
using System.Threading;
using Localization;
using Point = System.Windows.Point;
using Tracking.Common;
using Tracking.Common.Events;
using TrackResolveEvent = Tracking.Common.Events.TrackResolveEvent;
using Strings = Localization.Strings;
using RelayCommand = GUISDK.Controls.RelayCommand;
using Command = Tracking.Common.Command;

class PeopleCountingVisualizer : PluginVisualiser
{
    /// <summary>
    /// Plugin id used to read configuration and to send commands; RequestChannelSettings and
    /// UsesSegmentationMethod repeat the same value as literals.
    /// </summary>
    static readonly Guid PluginId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");

    private readonly DrawingVisual _mainDrawingVisual;
    private readonly PeopleCounterVisualizerView _view;
    private readonly PeopleCountingMetricVm _viewModel;

    /// <summary>
    /// Holds at most one trajectory per Id. AddOrReplaceTrajectory fills it and
    /// PruneStaleTrajectories removes entries during Render.
    /// </summary>
    private readonly List<Trajectory> _trajectories = new List<Trajectory>();

    /// <summary>
    /// Guards _isRequestInProgress, _isSettingsUpdated, _lastSettingsRequest and the write of
    /// _alerts, which both the event thread and the thread-pool request touch.
    /// </summary>
    readonly object _syncRoot = new object();

    private IPluginClientToolSet _clientToolSet;

    /// <summary>
    /// Stays null until the first successful settings response; DrawAlerts draws nothing while it
    /// is null.
    /// </summary>
    List<AlertSettings> _alerts = null;

    /// <summary> Индентификатор канала для отправки команд </summary>
    Guid _channelId = Guid.Empty;

    MenuAction _showLinesMenu;
    MenuAction _showTracksMenu;

    PeopleCounterVisualizerParams _visualizerParams;
    TimeSpan _renderInterval;
    DateTime _lastRenderTime;
    /// <summary>
    /// Set when a settings request is queued and cleared by RequestChannelSettings when it
    /// finishes, whatever the result, so at most one request is queued at a time.
    /// </summary>
    bool _isRequestInProgress = false;
    /// <summary>
    /// Set by a successful response and consumed once by TryUpdateChannelSettings, which then
    /// returns true.
    /// </summary>
    bool _isSettingsUpdated = false;

    /// <summary>
    /// When true, the tracks item is left out of the menu and ApplyDefaults switches tracks on.
    /// </summary>
    bool _usesSegmentationMethod;

    DateTime _lastSettingsRequest = DateTime.MinValue;

    /// <summary>
    /// Caps the node index at which the sparse drawing loop in DrawTrajectories stops; the final
    /// segment to the last node is still drawn.
    /// </summary>
    internal const int MaxTrajectoryNodes = 300;

    /// <summary>
    /// A trajectory not refreshed by a TrackResolveEvent within this time is removed on the next
    /// render.
    /// </summary>
    readonly static TimeSpan TrajectoryLifetime = new TimeSpan(0, 0, 4);
    readonly static TimeSpan SettingsRequestInterval = TimeSpan.FromSeconds(5);

    public PeopleCountingVisualizer(Guid id)
      : base(id)
    {
        _channelId = Guid.Empty;
        _alerts = null;

        _mainDrawingVisual = new DrawingVisual();

        _view = new PeopleCounterVisualizerView();
        _viewModel = new PeopleCountingMetricVm();
    }

    public override DrawingVisual RenderVisual => _mainDrawingVisual;

    /// <summary>
    /// _visualizerParams must be assigned before CreateMenu, because the menu items take their
    /// initial checked state from it.
    /// </summary>
    public override void Initialize(Guid pluginId, IPluginClientToolSet clientToolSet, IPluginVisualizerSet visualizerSet)
    {
        base.Initialize(pluginId, clientToolSet, visualizerSet);

        var vis = visualizerSet.VisualizeParams;
        if (vis.ParamsRef == null)
            vis.ParamsRef = PeopleCounterVisualizerParams.Create();
        _visualizerParams = (PeopleCounterVisualizerParams)vis.ParamsRef;

        _clientToolSet = clientToolSet;

        _usesSegmentationMethod = UsesSegmentationMethod(pluginId);

        // The pluginId argument is passed as the channel to look up, both here and to
        // UsesSegmentationMethod.
        var settings = clientToolSet.ConfigReader.GetFullPluginSettingsForChannel(PluginId, pluginId);
        var channelSettings = (ChannelSettings)settings.channelSpecificSettings;
        // Only the first alert's variant is used; without channel settings the view falls back to
        // the Default variant.
        var runTimeVariant = (channelSettings == null ? PeopleCountingVariant.Default : channelSettings.Alerts[0].PCVariant);


        CreateMenu();
        DrawPanel.AddVisual(_mainDrawingVisual);
        _view.DataContext = _viewModel;

        _viewModel.PeopleCountingVariant = runTimeVariant;
        _viewModel.ZoneCountResetRequested += OnZoneCountChanged;
        ControlsContrainer.Children.Add(_view);
        ControlsContrainer.SizeChanged += OnControlsContainerSizeChanged;
        // In archive mode the counters grid is hidden, and a zero interval makes Render redraw on
        // every event.
        if (ArchiveMode)
            _view.outerGrid.Visibility = Visibility.Hidden;
        _renderInterval = (ArchiveMode ? TimeSpan.Zero : TimeSpan.FromSeconds(0.25));
    }


    public override void ProcessEvent(Guid channelId, Gardalor.RealTimeFrameProviding.RawEvent chEv, bool isAlarm)
    {
        if (channelId == Guid.Empty)
            return;

        // A settings fetch is attempted on each event until TryUpdateChannelSettings reports a
        // completed update, so _channelId is assigned once, one event after the first successful
        // response.
        if (_channelId == Guid.Empty && TryUpdateChannelSettings(channelId))  
            _channelId = channelId;

        // A counters event is not a zone event, so it also falls into the else branch; none of the
        // later type checks match it.
        var ccuEvent = chEv as CountersUpdatedEvent;
        if (ccuEvent != null)
            UpdateCounters(ccuEvent.InCount, ccuEvent.OutCount);

        var zoneEvent = chEv as ZoneCountUpdatedEvent;
        if (zoneEvent != null)
            _viewModel.SetZones(zoneEvent.ZoneData);
        else
        {
            if (chEv is TrackResolveEvent)
            {
                var resolveEvent = (TrackResolveEvent)chEv;
                ProcessTrackResolve(resolveEvent, _trajectories);
            }
            else if (chEv is PeopleCountingCriticalFpsEvent)
            {
                var criticalFpsEvent = (PeopleCountingCriticalFpsEvent)chEv;
                UpdateFpsWarning(criticalFpsEvent.Fps, criticalFpsEvent.IsFpsCritical);
            }

        }
        // Runs for every event type; Render itself throttles the actual redraw.
        Render();
    }


    public override void Clear()
    {
        // Opening and immediately closing the render context leaves the visual empty.
        _mainDrawingVisual.RenderOpen().Close();
    }

    void OnControlsContainerSizeChanged(object sender, SizeChangedEventArgs e)
    {
        var panel = (Panel)sender;
        if (panel == null)
            return;

        // Below 370 px of width the view is collapsed. Otherwise it takes the full width and the
        // height minus 30 px.
        if (panel.ActualWidth < 370.0)
        {
            _view.Visibility = Visibility.Collapsed;
        }
        else
        {
            _view.Visibility = Visibility.Visible;
            _view.Height = panel.ActualHeight - 30;
            _view.Width = panel.ActualWidth;
        }
    }

    void OnShowLinesToggled(object parameter)
    {
        // The checkable menu item has already flipped IsChecked; copying it into the visual params
        // persists the choice.
        _visualizerParams.IsDrawPc = _showLinesMenu.IsChecked;
    }

    void OnShowTracksToggled(object parameter)
    {
        _visualizerParams.IsDrawPcTracks = _showTracksMenu.IsChecked;
    }


    void CreateMenu()
    {
        // Prevents a second menu registration if this is called again.
        if (_showLinesMenu != null)
            return;
        _showLinesMenu = new MenuAction(null)
      {
          IsCheckable = true,
          Header = Strings.Tracker.Visualisator.ShowIntersectionLinePC,
          IsChecked = _visualizerParams.IsDrawPc,
          Command = new RelayCommand(OnShowLinesToggled)
      };

        // Always created even when it is not added to the menu, because DrawTrajectories and
        // ApplyDefaults read its IsChecked.
        _showTracksMenu = new MenuAction(null)
        {
            IsCheckable = true,
            Header = Strings.Tracker.Visualisator.ShowTracksPC,
            IsChecked = _visualizerParams.IsDrawPcTracks,
            Command = new RelayCommand(OnShowTracksToggled)
        };


        var trMenu = new MenuAction(3, 2147483646, null)
        {
            Header = Strings.Tracker.Visualisator.PeopleCounting,
            IsPlugin = true
        };

        trMenu.Items.Add(_showLinesMenu);
        if (!_usesSegmentationMethod)
            trMenu.Items.Add(_showTracksMenu);
        RegisterPluginMenuAction(trMenu);
    }


    internal static void ProcessTrackResolve(TrackResolveEvent resolveEvent, List<Trajectory> tracks)
    {
        var t = resolveEvent.Trajectory;

        if (t == null)
            return;

        // PrevDrawTime is stamped on the stored object, so a replaced trajectory restarts its
        // four-second lifetime.
        AddOrReplaceTrajectory(t, tracks);
        t.PrevDrawTime = DateTime.Now;
    }

    /// <summary>
    /// Linear search by Id. The first match is replaced in place, so list order is kept; with no
    /// match the trajectory goes to the end.
    /// </summary>
    static void AddOrReplaceTrajectory(Trajectory trajectory, List<Trajectory> list)
    {
        bool found = false;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].Id != trajectory.Id)
                continue;

            list[i] = trajectory;
            found = true;
            break;
        }

        if (!found)
            list.Add(trajectory);
    }

    static System.Windows.Media.Color GetTrajectoryColor(Guid id)
    {
        // The first four bytes of the Guid, read as an ARGB integer, give the colour, so the same
        // Id always gets the same colour. The alpha byte is then replaced by 200.
        var color = System.Drawing.Color.FromArgb(BitConverter.ToInt32(id.ToByteArray(), 0));
        return System.Windows.Media.Color.FromArgb(200, color.R, color.G, color.B);
    }

    static Point ToInterfacePoint(TrajectoryNode node, double width, double height)
    {
        return new Point()
        {
            X = EventAlertCrdConvertor.ConvertRelToIfaceCrd(node.ObjPoint.X, width),
            Y = EventAlertCrdConvertor.ConvertRelToIfaceCrd(node.ObjPoint.Y, height),
        };
    }
    void DrawSegment(DrawingContext dc, TrajectoryNode from, TrajectoryNode to, double width, double height, System.Windows.Media.Pen pen)
    {
        var start = ToInterfacePoint(from, width, height);
        var end = ToInterfacePoint(to, width, height);
        dc.DrawLine(pen, start, end);
    }

    /// <summary>
    /// Alert points are fractions of the panel size. For example, (0.5, 0.25) on an 800x600 panel
    /// gives (400, 150).
    /// </summary>
    static Point ScalePoint(Point point, double scaleX, double scaleY)
    {
        return new Point()
        {
            X = point.X * scaleX,
            Y = point.Y * scaleY
        };
    }

    private static System.Windows.Media.Pen CreateAlertPen(bool bold, bool solid)
    {
        System.Windows.Media.Brush brush;
        // Bold gives an orange 4 px pen. Otherwise the pen is a light 2 px one, and both non-bold
        // branches pick the same brush; dashing depends only on solid.
        if (bold)
            brush = StyleDictionary.OrangeBrush;
        else
            if (solid)
            brush = StyleDictionary.LightBrush;
        else
            brush = StyleDictionary.LightBrush;
        var pen = bold ? new System.Windows.Media.Pen(brush, 4) :
            new System.Windows.Media.Pen(brush, 2);
        if (!solid)
            pen.DashStyle = DashStyles.Dash;

        return pen;
    }

    /// <summary> отрисовка линий</summary>
    private void DrawLineAlert(DrawingContext dc, AlertSettings tae, bool bold)
    {
        var pen = CreateAlertPen(bold, true);
        double width = DrawPanel.PanelWidth, height = DrawPanel.PanelHeight;

        // The first two points of the alert define the counting line.
        var a1 = ScalePoint(tae.Points[0], width, height);
        var a2 = ScalePoint(tae.Points[1], width, height);
        dc.DrawLine(pen, a1, a2);

        Point arrow1Start = new Point(), arrow1End = new Point(), 
            arrow2Start = new Point(), arrow2End = new Point(), 
            arrow3Start = new Point(), arrow3End = new Point();
        bool arrowForward;
        // Arrow direction: the Default and OnlyIn variants follow
        // IsFirstDirectionEnter_PeopleCounting, and any other variant inverts it.
        if (tae.PCVariant == PeopleCountingVariant.Default)
        {
            arrowForward = tae.IsFirstDirectionEnter_PeopleCounting;
        }
        else
        {
            arrowForward = (tae.PCVariant == PeopleCountingVariant.OnlyIn ? tae.IsFirstDirectionEnter_PeopleCounting :
                    !tae.IsFirstDirectionEnter_PeopleCounting);
        }

        DrawArrowHelper.GetArrowCrd(arrowForward, a1.X, a1.Y, a2.X, a2.Y, ref arrow1Start, ref arrow1End, ref arrow2Start, 
            ref arrow2End, ref arrow3Start, ref arrow3End);

        dc.DrawLine(pen, arrow1Start, arrow1End);
        dc.DrawLine(pen, arrow2Start, arrow2End);
        dc.DrawLine(pen, arrow3Start, arrow3End);
        // Only the Default variant draws no enter/exit label.
        if (tae.PCVariant == PeopleCountingVariant.Default)
            return;
        // текст "enter" и "exit" 
        var fontSize = StyleDictionary.SmallFontSize;

        // The Line shape is never shown; it only passes the first arrow segment to
        // GetLabelPosition.
        var line = new System.Windows.Shapes.Line()
        {
            X1 = arrow1Start.X, X2 = arrow1End.X, 
            Y1 = arrow1Start.Y, Y2 = arrow1End.Y
        };
        string txt = tae.PCVariant == PeopleCountingVariant.OnlyIn ? Strings.Tracker.Visualisator.Entering : Strings.Tracker.Visualisator.Exiting;
        var textPosition = PeopleCountingHelpers.GetLabelPosition(line, txt, fontSize);
        var typeface = new Typeface(StyleDictionary.RegularFontFamily.Source);
        var textBrush = new SolidColorBrush(StyleDictionary.WhiteBrush.Color);
        var formattedText = new FormattedText(
          txt,
          System.Globalization.CultureInfo.InvariantCulture,
          System.Windows.FlowDirection.LeftToRight,
          typeface,
          fontSize,
          textBrush);
        double cornerRadius = StyleDictionary.CornerRadiusUnit;
        // The background rectangle extends the text bounds by one corner radius on every side.
        var rectTxt = new System.Windows.Rect(
          textPosition.X - cornerRadius, 
          textPosition.Y - cornerRadius, 
          formattedText.Width + cornerRadius * 2, 
          formattedText.Height + cornerRadius * 2);

        // Black background whose alpha is DisabledOpacity scaled to a byte; for example, 0.5 gives
        // 127.
        var rectBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(
        (byte)(StyleDictionary.DisabledOpacity * 255), 0, 0, 0));
        dc.DrawRoundedRectangle(rectBrush, null, rectTxt, cornerRadius, cornerRadius);
        dc.DrawText(formattedText, textPosition);
    }

    void DrawAlerts(DrawingContext dc)
    {
        if (_alerts == null)
            return;
        if (!_showLinesMenu.IsChecked)
            return;
        if (dc == null)
            return;

        // Every alert line is drawn with the bold pen.
        foreach (var alert in _alerts)
            DrawLineAlert(dc, alert, true);
        
    }

    /// <summary>
    /// Runs on a thread-pool thread. The server call happens outside the lock, and then the shared
    /// state is updated under it.
    /// </summary>
    void RequestChannelSettings(object parameter)
    {
        var query = (ChannelSettingsQuery)parameter;
        var resultcc = _clientToolSet.SendChannelsCommand(Guid.Parse("3FD6A594-8795-44F9-B1E1-8D53112E518C"), query.Channels, query.Command);
        lock (_syncRoot)
        {
            // Stamped before the result checks, so even a failed or empty response makes the next
            // attempt wait SettingsRequestInterval.
            _lastSettingsRequest = DateTime.Now;
            _isRequestInProgress = false;
            if (resultcc == null)
                return;

            if (resultcc.Count == 0)
                return;
            object firstValue = null;

            // Only the value of the first result is used.
            foreach (var result in resultcc)
            {
                firstValue = result.Value;
                break;
            }

            if (firstValue == null)
                return;
            _lastSettingsRequest = DateTime.Now;
            var channelSettings = (ChannelSettings)firstValue;
            _alerts = channelSettings.Alerts;
            _isSettingsUpdated = true;
            
        }
    }


    /// <summary>
    /// Returns true once after a completed update has been stored, and false while a request is
    /// running, during the wait interval, or right after queuing a new request.
    /// </summary>
    bool TryUpdateChannelSettings(Guid channelId)
    {
        #region проверка, не выполняется ли работа с сервером, обновление настроек
        bool requestInProgress = false;
        bool settingsUpdated = false;
        DateTime la;
        lock (_syncRoot)
        {
            requestInProgress = _isRequestInProgress;
            settingsUpdated = _isSettingsUpdated;
            la = _lastSettingsRequest;
        }

        if (requestInProgress) // выполняется синхронизация с сервером 
            return false;

        if (settingsUpdated)
        {
            lock (_syncRoot)
            {
                _isSettingsUpdated = false;
            }
            // выполнено, но не обработано обновление настроек 
            return true;
        }

        var now = DateTime.Now;
        // For example, with the last request at 10:00:00 and now 10:00:03, no new request is made
        // until 10:00:05.
        if ((now < la + SettingsRequestInterval))  // недавно выполняли запрос, обождем 
            return false;

        #endregion

        var channelIds = new List<Guid> { channelId };
        var tlpCmd = new Command(CommandType.GetSettings);
        var args = new ChannelSettingsQuery(channelIds, tlpCmd, channelId);
        // If the work item cannot be queued, no flag is set, so the next event will try again.
        // The lock is held while queuing, so the request cannot clear the flag before it is set.
        lock (_syncRoot)
        {
            if (!ThreadPool.QueueUserWorkItem(RequestChannelSettings, args))
                return false;

            _isRequestInProgress = true;
        }

        return false;
    }

    private void Render()
    {
        DateTime now = DateTime.Now;
        // For example, with a 0.25 s interval, an event 0.1 s after the last redraw is skipped,
        // and its changes appear at the next render.
        if (now - _lastRenderTime < _renderInterval)
            return;
        // The Open method returns a DrawingContext object. 
        using (var drawingContext = _mainDrawingVisual.RenderOpen())
        {
            DrawAlerts(drawingContext);
            DrawTrajectories(drawingContext);
            // Pruning after drawing means a stale trajectory is drawn one last time before it is
            // removed.
            PruneStaleTrajectories(_trajectories);
        }
        _lastRenderTime = now;
    }

    internal static void PruneStaleTrajectories(List<Trajectory> trajectories)
    {
        DateTime now = DateTime.Now;
        var obsoleteTr = trajectories.Where(x => x.PrevDrawTime + TrajectoryLifetime < now).ToList();
        foreach (Trajectory tr in obsoleteTr)
            trajectories.Remove(tr);
    }

    void UpdateCounters(long inn, long outCount)
    {
        _viewModel.InPeopleCount = inn.ToString();
        _viewModel.OutPeopleCount = outCount.ToString();
    }

    void UpdateFpsWarning(double fps, bool isFpsCritical)
    {
        if (!isFpsCritical)
        {
            _viewModel.WarningText = string.Empty;
            return;
        }
        else
        {
            // The short message and the second message are joined with a line break.
            _viewModel.WarningText = string.Format(
                "{0}{1}{2}", Strings.Tracker.Visualisator.AlarmLowFpsMsgShort, Environment.NewLine,
                Strings.Tracker.Visualisator.AlarmLowFpsMsg2);
        }
    }


    /// <summary>рисует все траектории</summary>
    void DrawTrajectories(DrawingContext dc)
    {
        if (!_showTracksMenu.IsChecked)
            return;
        double width = DrawPanel.PanelWidth, height = DrawPanel.PanelHeight;
        for (int jj = 0; jj < _trajectories.Count; jj++)
        {
            var trajectory = _trajectories[jj];
            // At least two nodes are needed to form a segment.
            if (trajectory.Nodes.Count < 2)
                continue;
            var id = trajectory.Id;
            var pen = new System.Windows.Media.Pen(new SolidColorBrush(GetTrajectoryColor(id)), 2);

            // координаты конца предыдущего отрезка траектории
            TrajectoryNode prevLineEnd = trajectory.Nodes[0];

            // координаты начала очередного отрезка траектории
            TrajectoryNode curLineStart = trajectory.Nodes[0];

            TrajectoryNode curLineEnd = trajectory.Nodes[0];

            // Sparse sampling: the index starts at 1 and advances by min(mm/10 + 2, 5), visiting
            // 1, 3, 5, 7, 9, 11, 14, 17, 20, 24, 28, 32, 37 and so on, joining each visited node
            // to the previous one.
            int stopIndex = Math.Min(trajectory.Nodes.Count - 1, MaxTrajectoryNodes);
            for (int mm = 1; mm < stopIndex; )
            {
                curLineStart = trajectory.Nodes[mm];
                DrawSegment(dc, prevLineEnd, curLineStart, 
                    width, height, pen);
                prevLineEnd = curLineStart;
                var jumpStep = Math.Min(mm / 10 + 2, 5);
                mm += jumpStep;
            }
            // The last segment always joins the last drawn node to the final node. With two nodes
            // the loop is skipped and this draws node 0 to node 1.
            curLineEnd = trajectory.Nodes[trajectory.Nodes.Count - 1];
            DrawSegment(dc, curLineStart, curLineEnd, width, height, 
                pen);
        }

    }

    /// <summary>
    /// Returns false only when the channel's first alert uses neither OpticalFlow nor Mixed. A
    /// missing channel, missing settings or an exception, which is logged, all give true.
    /// </summary>
    bool UsesSegmentationMethod(Guid channelId)
    {
        bool serverIsReady = true;
        try
        {
            var configReader = _clientToolSet.ConfigReader;
            var channels = configReader.GetChannels();
            var pluginId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");
            foreach (var channel in channels)
            {
                if (channel.Id != channelId) // поиск канала в списке подключенных к модулю 
                    continue;
                var settings = configReader.GetFullPluginSettingsForChannel(pluginId, channel.Id);
                var trackerSettings = settings.channelSpecificSettings;
                var channelSettings = trackerSettings as ChannelSettings;
                if (channelSettings != null)
                    serverIsReady = (channelSettings.Alerts[0].PCMethod == PeopleCountingMethod.OpticalFlow
                                       || (channelSettings.Alerts[0].PCMethod == PeopleCountingMethod.Mixed));

                return serverIsReady;
            }
        }
        catch (Exception x)
        {
            ErrorLogger.LogException(x, "Ошибка при определении, используется ли метод подсчета посетителей на основе оптического потока");
        }

        return serverIsReady;
    }


    protected override void ApplyDefaults()
    {
        // Line drawing is always switched on by default.
        _showLinesMenu.IsChecked = true;
        OnShowLinesToggled(null);

        // Tracks are switched on only for the segmentation method; otherwise the current check
        // state is kept but still copied into the params.
        if (_usesSegmentationMethod)
            _showTracksMenu.IsChecked = true;
        OnShowTracksToggled(null);

    }
    /// <summary>
    /// Sends the new count requested by the view for that zone to the channel stored in _channelId.
    /// </summary>
    void OnZoneCountChanged(Guid vehicle, long newZoneCount)
    {
        var command = new SetZoneCountCommand(vehicle, newZoneCount);
        _clientToolSet.SendChannelsCommand(PluginId, new List<Guid>() { _channelId }, command);
    }

}
