/*
 * Draws a people-counting overlay on a video panel and keeps running in/out counters for one
 * channel. Initialize reads the plugin settings, builds the context menu and adds the counter
 * view. ProcessEvent then sorts each incoming event by type: frame begin and end events open and
 * close the drawing context, count events add to or re-base the counters, and settings replies
 * update the alert zones. Archive searches and settings queries run on the thread pool. The
 * counters and request flags they share with the event path are guarded by _syncRoot.
 */
using Alrelin.ZalraRo;
using GUISDK.Themes;
using Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;

internal partial class PeopleCounterVisualizer : Gardalor.GUI.PluginVisualiser
{

  #region Initialization
  /// <summary>
  /// Stored in Initialize and used later from thread-pool work to send channel commands and to read
  /// the channel configuration.
  /// </summary>
  private Gardalor.IPluginClientToolSet _clientToolSet;

  /// <summary>
  /// Stays Empty until CheckAndSetMaxRetryTimeUpdateZoneSettings returns true in ProcessEvent.
  /// While it is Empty, SetNewZeroTime returns early and archive searches carry an Empty channel
  /// id.
  /// </summary>
  private Guid _id = Guid.Empty;
  /// <summary>
  /// Null until a settings reply or a zones update event arrives. DrawZonesThresholds draws nothing
  /// while it is null.
  /// </summary>
  private List<AlertSettings> _alerts = null;

  private Gardalor.Archiving.IArchiveEventsReader _arcReader;
  private Gardalor.GUI.MenuAction _showLine;
  private Gardalor.GUI.MenuAction _showTracks;
  /// <summary>
  /// The same object held by the visualizer set's parameters, so the menu handlers write their draw
  /// flags straight into the host's parameters.
  /// </summary>
  private PeopleCounterVisualizerParams _pcParams;

  /// <summary>
  /// Start of the current counting period, held in local time. It is converted to UTC through
  /// _localTimeZoneInfo before any comparison or arithmetic.
  /// </summary>
  System.DateTime _zeroTime = System.DateTime.MinValue;
  /// <summary>
  /// A period type of None means the counters are never reset, and the zero time is then ignored.
  /// </summary>
  private CntResetPeriod _countingPeriod = new CntResetPeriod(CntResetPeriodType.None);

  /// <summary>
  /// Read only in OnZeroTimeSetterClosed and UnSubscribe. Null means there is no dialog to close.
  /// </summary>
  private Gardalor.GUI.ZeroTimeSetterPCControl _zeroTimeSetter;
  /// <summary>
  /// Open only between a frame begin event and the matching frame end event, and null outside that
  /// window. Every drawing method returns early when it is null.
  /// </summary>
  private DrawingContext _drawingContext;

  /// <summary>
  /// Key used with the config reader to fetch this plugin's settings for a channel.
  /// </summary>
  private static readonly Guid _pluginId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");
  /// <summary>
  /// Minimum gap between settings queries. For example, if the last query was stamped at 12:00:00,
  /// the next one may be sent at 12:00:05.
  /// </summary>
  private static readonly TimeSpan _settingsRetryInterval = TimeSpan.FromSeconds(5);

  public override System.Windows.Media.DrawingVisual Visual
  {
    get { return _drawingVisual; }
  }

  /// <summary>
  /// Resets the same fields to the values their initializers already give.
  /// </summary>
  public PeopleCounterVisualizer(Guid id)
    : base(id)
  {
    _id = Guid.Empty;
    _alerts = null;
    _zeroTime = System.DateTime.MinValue;
    _countingPeriod = new CntResetPeriod(CntResetPeriodType.None);
    _isEnabledActiveContours = false;
    _fps = 10;
  }

  private readonly PeopleCountingVisualizerView _view = new PeopleCountingVisualizerView();
  private readonly PeopleCountingViewModel _viewModel = new PeopleCountingViewModel();

  /// <summary>
  /// Order matters here. _pcParams must exist before InitAndSubscribe, because the menu items read
  /// its flags. _clientToolSet must be set before IsChanelOfOpticalFlowMethod, which reads the
  /// configuration through it. The optical-flow flag must be known before the menu is built,
  /// because it decides whether the track item is added.
  /// </summary>
  public override void Initialize(Guid channelId, IPluginClientToolSet toolSet, Gardalor.GUI.IPluginVisualizerSet visualizerSet)
  {
    base.Initialize(channelId, toolSet, visualizerSet);
    var visualizeParams = visualizerSet.VisualizeParams;
    // When the host has no parameters yet, defaults are created and stored, so that later sessions
    // share the same object.
    if (visualizeParams.ParamsRef == null)
      visualizeParams.ParamsRef = PeopleCounterVisualizerParams.Create();
    _pcParams = (PeopleCounterVisualizerParams)visualizeParams.ParamsRef;
    _clientToolSet = toolSet;
    _arcReader = toolSet.ArchiveEventsReader;
    _isOpticalFlowChannel = IsChanelOfOpticalFlowMethod(channelId);

    var settings = toolSet.ConfigReader.GetFullPluginSettingsForChannel(_pluginId, channelId);
    var settingsV2 = settings.channelSpecificSettings as ChannelSettings;
    // Falls back to the default variant when the channel settings are not ChannelSettings.
    _pcVariant = settingsV2?.Alerts[0].PCVariant ?? default(PeopleCountingVariant);

    InitAndSubscribe();

    var gs = settings.generalSettings as GeneralSettings;
    // The zero time is taken only when a reset period is configured; otherwise it stays MinValue.
    if (gs != null)
    {
      _countingPeriod = gs.CountingPeriod;
      if (_countingPeriod.RPType != CntResetPeriodType.None)
        _zeroTime = gs.ZeroCountingTime;
    }

    // Without this, nothing drawn into _drawingVisual by ProcessEvent would appear on the panel.
    DrawPanel.AddVisual(_drawingVisual);

    // The view is anchored to the top right, 30 units down. The size handler subtracts the same 30
    // from the height.
    Canvas.SetRight(_view, 0);
    Canvas.SetTop(_view, 30);
    _view.DataContext = _viewModel;

    _viewModel.PeopleCountingVariant = _pcVariant;
    ControlsContrainer.Children.Add(_view);

    ControlsContrainer.SizeChanged += OnControlsContainerSizeChanged;

    // In archive mode the counter grid is hidden, although the view itself stays in the container.
    if (ArchiveMode)
      _view.RootGrid.Visibility = Visibility.Hidden;
  }

  /// <summary>
  /// Opening and then closing a render context with nothing drawn replaces the visual's content
  /// with nothing, which empties the overlay.
  /// </summary>
  public override void Clear()
  {
    _drawingVisual.RenderOpen().Close();

  }

  /// <summary>
  /// Below a width of 370 the counter view is collapsed. Otherwise it takes the full width and the
  /// height minus the 30-unit top offset. For example, an 800×600 container gives an 800×570 view.
  /// </summary>
  private void OnControlsContainerSizeChanged(object source, SizeChangedEventArgs args)
  {
    var sender = (Panel)source;
    if (sender == null)
      return;

    double MinDisplayWidth = 370.0;

    if (sender.ActualWidth < MinDisplayWidth)
    {
      _view.Visibility = Visibility.Collapsed;
    }
    else
    {
      _view.Visibility = Visibility.Visible;
      _view.Height = sender.ActualHeight - 30;
      _view.Width = sender.ActualWidth;
    }
  }

  private void OnShowLineChanged(Object parameter)
  {
    _pcParams.IsDrawPc = ((MenuItem)_showLine).IsChecked ? true : false;
  }

  private void OnShowTracksChanged(Object parameter)
  {
    _pcParams.IsDrawPcTracks = ((MenuItem)_showTracks).IsChecked ? true : false;
  }

  /// <summary>
  /// The check on _showLine makes a repeated call a no-op, so the plugin menu is registered only
  /// once.
  /// </summary>
  void InitAndSubscribe()
  {
    if (_showLine != null)
      return;

    //Добавлена возможность включать и отключать отображение линии
    _showLine = new Gardalor.GUI.MenuAction(null)
    {
      IsCheckable = true,
      Header = Strings.Tracker.Visualisator.ShowIntersectionLinePC,
      IsChecked = _pcParams.IsDrawPc,
      Command = new Gardalor.GUI.RelayCommand(OnShowLineChanged)
    };

    //Возможность включать и отключать отображение отладочных треков
    _showTracks = new Gardalor.GUI.MenuAction(null)
    {
      IsCheckable = true,
      Header = Strings.Tracker.Visualisator.ShowTracksPC,
      IsChecked = _pcParams.IsDrawPcTracks,
      Command = new Gardalor.GUI.RelayCommand(OnShowTracksChanged),
    };

    Gardalor.GUI.MenuAction trackerPluginMenuAction = new Gardalor.GUI.MenuAction(3, int.MaxValue - 1, null)
    {
      Header = Strings.Tracker.Visualisator.PeopleCounting,
      IsPlugin = true
    };

    trackerPluginMenuAction.Items.Add(_showLine);
    // _showTracks is created even when it is left out of the menu, so its handler and
    // ResetToDefaults can still read its check state.
    if (!_isOpticalFlowChannel)
      trackerPluginMenuAction.Items.Add(_showTracks);

    RegisterPluginMenuAction(trackerPluginMenuAction);
  }

  /// <summary>
  /// Closes the open dialog and detaches the close handler. A new delegate built from the same
  /// method removes the handler, because delegate equality compares the target and the method.
  /// </summary>
  void UnSubscribe()
  {
    if (_zeroTimeSetter == null)
      return;
    _zeroTimeSetter.Close();
    _zeroTimeSetter.Closed -= new EventHandler(OnZeroTimeSetterClosed);
  }

  /// <summary>
  /// With a positive dialog result, the zero time is snapped using the chosen time and period, and
  /// the counters are rebuilt from the archive up to the present. UnSubscribe runs whatever the
  /// result.
  /// </summary>
  private void OnZeroTimeSetterClosed(object sender, EventArgs args)
  {

    if (_zeroTimeSetter != null && _zeroTimeSetter.DialogResult == true)
    {
      var t = _zeroTimeSetter.GetTime();
      var period = _zeroTimeSetter.GetPeriod();

      SetNewZeroTime(t, period, _id);
      SetStartCountersAsync(DateTime.Now.ToUniversalTime());
    }
    UnSubscribe();
  }

  /// <summary>
  /// Runs on the thread pool. It first finds a baseline event: the first one at or after StartTime,
  /// or failing that the last one before it. If both base counts in the request are nonzero, each
  /// counter becomes base minus baseline; for example, a base of 150 and a baseline of 120 give 30.
  /// Otherwise it looks up the latest event between StartTime and EndTime and uses that event minus
  /// the baseline.
  /// </summary>
  void FindZeroTimeCountersHandler(Object state)
  {
    try
    {
      CountersSearchRequest findParam = (CountersSearchRequest)state;

      // Ascending order with a single result returns the earliest counting event from the start
      // time onward.
      var searchParam = new SpecialEventsSearchParams(
        channelIds: findParam.ChannelIds.ToSelectedItemsStrict(),
        requestedEventTypes: PeopleCountingResultHelper.EventTypes,
        eventCategories: Gardalor.SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateAll(),
        fromTime: findParam.StartTime,
        toTime: null,
        order: true,
        firstIndex: 0,
        totalEventsCount: 1);

      var response = _arcReader.FindSpecialEvents(searchParam) ;
      PeopleCountingEvent res = PeopleCountingResultHelper.GetCorrectResult(response);

      //не нашли начальное значение
      if (res == null)
      {
        // Descending order bounded by the start time returns the most recent event before the
        // period began. It serves as the baseline when nothing has been recorded since.
        searchParam = new SpecialEventsSearchParams(
        channelIds: findParam.ChannelIds.ToSelectedItemsStrict(),
        requestedEventTypes: PeopleCountingResultHelper.EventTypes,
        eventCategories: Gardalor.SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateAll(),
        fromTime: null,
        toTime: findParam.StartTime,
        order: false,
        firstIndex: 0,
        totalEventsCount: 1);

        response = _arcReader.FindSpecialEvents(searchParam);
        res = PeopleCountingResultHelper.GetCorrectResult(response);
        if (res == null)
        {
          //не нашли начальное и конечное значение
          return;
        }
      }

      //устанавливаем вычисленные значения, та которые позволят нам отображать абсолютные значения достоверные без ложных срабатываний
      if (findParam.InCountBase != 0 && findParam.OutCountBase != 0)
      {
        // The counters are also read and incremented by ProcessEvent, so both writes happen under
        // the lock.
        lock (_syncRoot)
        {
          _inCount = findParam.InCountBase - res.InCount;
          _outCount = findParam.OutCountBase - res.OutCount;
        }
      }
      else
      {
        // Descending order within the window returns the latest total recorded before EndTime.
        searchParam = new SpecialEventsSearchParams(
          channelIds: findParam.ChannelIds.ToSelectedItemsStrict(),
          requestedEventTypes: PeopleCountingResultHelper.EventTypes,
          eventCategories: Gardalor.SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateAll(),
          fromTime: findParam.StartTime,
          toTime: findParam.EndTime,
          //endtime - последний найденный итог
          order: false,
          firstIndex: 0,
          totalEventsCount: 1);

        response = _arcReader.FindSpecialEvents(searchParam);
        PeopleCountingEvent res2 = PeopleCountingResultHelper.GetCorrectResult(response);

        lock (_syncRoot)
        {
          if (res2 == null)
          {
            // No total inside the window means nothing has been counted since the baseline, so
            // both counters restart at zero.
            _inCount = 0;
            _outCount = 0;
          }
          else
          {
            // For example, a baseline of in 40 / out 35 and a window total of in 52 / out 41 give
            // counters of 12 and 6.
            long ac = res2.InCount - res.InCount;
            long ad = res2.OutCount - res.OutCount;

            _inCount = ac;
            _outCount = ad;
          }
        }
      }
    }
    catch (Exception ex)
    {

      // On any failure the error is logged and the counters keep their previous values.
      Log.LogHelper.TraceError(ex, "PeopleCounterVisualizator -> FindZeroTimeCountersHandler");
    }
  }

  /// <summary>
  /// Clamps t to the present, then moves the zero time forward by whole periods: tick is the floor
  /// of the elapsed time over the period, and tick × period in whole hours is added. For example,
  /// with a zero time of 00:00 UTC, a 24 h period and t 53 h later, tick is 2 and the new zero time
  /// is 48 h after the old one. The event callers check that the period is nonzero before calling.
  /// </summary>
  void SetNewZeroTime(System.DateTime t, CntResetPeriod period, Guid chId)
  {
    if (t > DateTime.Now.ToUniversalTime())
      t = DateTime.Now.ToUniversalTime();

    if (chId == Guid.Empty)
    return;

    // _zeroTime is stored in local time, so it is converted to UTC for the arithmetic and back
    // again afterwards.
    var currentZeroTime = TimeZoneInfo.ConvertTimeToUtc(_zeroTime, _localTimeZoneInfo);

    TimeSpan timeSpan = t - currentZeroTime;
    var tick = (int)Math.Floor(timeSpan.TotalSeconds / period.Period.TotalSeconds);

    //после установки за предел времени получаем время начиная с которого можем считать
    DateTime newZeroTime = currentZeroTime + new TimeSpan((int)(tick * period.Period.TotalHours), 0, 0);
    _zeroTime = TimeZoneInfo.ConvertTimeFromUtc(newZeroTime, _localTimeZoneInfo);

    _countingPeriod = period;
  }

  /// <summary>
  /// Reads _zeroTime, so it must run after SetNewZeroTime. Without an event, both bases are 0, and
  /// the handler then takes the end total from the archive. The request is queued on the thread
  /// pool so the archive searches do not block event processing.
  /// </summary>
  void SetStartCountersAsync(System.DateTime endSearchTime, PeopleCountingEvent endEvent = null)
  {
    var chs = new List<Guid>() { _id };
    var searchStartTime = TimeZoneInfo.ConvertTimeToUtc(_zeroTime, _localTimeZoneInfo);
    long coutnIn = endEvent != null ? endEvent.InCount : 0;
    long countOut = endEvent != null ? endEvent.OutCount : 0;

    var obj = new CountersSearchRequest(chs, searchStartTime, endSearchTime, coutnIn, countOut);
    System.Threading.ThreadPool.QueueUserWorkItem(FindZeroTimeCountersHandler, obj);
  }

  /// <summary>
  /// Converts the blob's library coordinates into panel coordinates, scaling by the panel width and
  /// height.
  /// </summary>
  private static Point GetNormPoint(BlobEx blob, double width, double height)
  {
    Point p = new Point()
    {
      X = Gardalor.Analysis.TrackerNS.EventAlertCrdConvertor.ConvertLibToIfaceCrd(blob.Blob.x, width),
      Y = Gardalor.Analysis.TrackerNS.EventAlertCrdConvertor.ConvertLibToIfaceCrd(blob.Blob.y, height),
    };
    return p;
  }

  private void DrawLine(BlobEx b1, BlobEx b2, double width, double height, Pen pen)
  {
    Point p1 = GetNormPoint(b1, width, height);
    Point p2 = GetNormPoint(b2, width, height);

    _drawingContext.DrawLine(pen, p1, p2);
  }

  /// <summary>
  /// Scales a normalized point by the panel size. For example, (0.5, 0.25) on an 800×600 panel
  /// gives (400, 150).
  /// </summary>
  private static Point ToPanelPoint(Point norm, double w, double h)
  {
    Point p = new Point()
    {
      X = norm.X * w,
      Y = norm.Y * h
    };
    return p;
  }

  /// <summary>
  /// A bold pen is orange and 4 wide; otherwise it is light and 2 wide. An uncounted pen is dashed.
  /// </summary>
  private static Pen CreatePen(bool isBold, bool counted)
  {
    var color = isBold ? StyleDictionary.OrangeBrush : StyleDictionary.LightBrush;

    Pen pen = isBold ? new Pen(color, 4) : new Pen(color, 2);
    if (!counted)
    {
      pen.DashStyle = DashStyles.Dash;
    }
    return pen;
  }

  /// <summary>
  /// Draws the crossing line and a three-segment arrow, each first with the solid pen and then with
  /// the dashed pen over it. GetArrowCrd fills the arrow segments from the line ends, and its first
  /// argument is true when the alert's direction equals has_line.
  /// </summary>
  private void DrawLineAlert(AlertSettings tae, bool bold)
  {
    Pen pen = CreatePen(bold, true);
    Pen uncountedPen = CreatePen(bold, false);

    var width = DrawPanel.PanelWidth;
    var height = DrawPanel.PanelHeight;

    Point p1 = ToPanelPoint(tae.Points[0], width, height);
    Point p2 = ToPanelPoint(tae.Points[1], width, height);

    //рисуем линию пересечения
    _drawingContext.DrawLine(pen, p1, p2);
    _drawingContext.DrawLine(uncountedPen, p1, p2);
    
    Point start1, end1, start2, end2, start3, end3;
    // All six points start at the default, because they are passed by ref to be filled in.
    start1 = end1 = start2 = end2 = start3 = end3 = new Point();
    Gardalor.GUI.DrawArrowHelper.GetArrowCrd(tae.Direction_PeopleCounting == Direction.has_line, p1.X, p1.Y, p2.X, p2.Y, ref start1, ref end1, ref start2, ref end2, ref start3, ref end3);
    //рисуем стрелочку
    _drawingContext.DrawLine(pen, start1, end1);
    _drawingContext.DrawLine(pen, start2, end2);
    _drawingContext.DrawLine(pen, start3, end3);
    
    _drawingContext.DrawLine(uncountedPen, start1, end1);
    _drawingContext.DrawLine(uncountedPen, start2, end2);
    _drawingContext.DrawLine(uncountedPen, start3, end3);
  }

  /// <summary>
  /// Called at frame begin right after the context is opened, so the thresholds lie under the
  /// tracks drawn at frame end. Every alert is drawn bold.
  /// </summary>
  private void DrawZonesThresholds()
  {
    if (_alerts == null) return;

    //Порог срабатывания - линия пересечения
    if (!((MenuItem)_showLine).IsChecked) return;

    if (_drawingContext == null)
      return;

    foreach (var ta in _alerts)
    {
      DrawLineAlert(ta, true);
    }
  }

  /// <summary>
  /// The guard on _drawingContext means the view model is updated only during the frame end step.
  /// Nothing is shown until the first counting event has initialized the counters.
  /// </summary>
  private void ShowCounters()
  {
    if (_drawingContext == null)
    {
      return;
    }
    if (!_isCountersInitialized)
      return;
    _viewModel.InPeopleCount = _inCount.ToString();
    _viewModel.OutPeopleCount = _outCount.ToString();
  }

  /// <summary>
  /// Runs on the thread pool. It sends get_settings, takes only the first reply value, and under
  /// the lock replaces the alerts, raises _isUpdateRequired and sets MethodCode from the first
  /// alert's method. _isRequesting is cleared even when the reply is empty, so the next retry can
  /// follow after the interval.
  /// </summary>
  void QueryAlgorithm(Object state)
  {
    ChannelCommands.CommandArgs cmdParam = (ChannelCommands.CommandArgs)state;
    var ss = _clientToolSet.SendChannelsCommand(typeof(PeopleCountingAnalyst).GUID, cmdParam.ChannelIds, cmdParam.Parameter);
    lock (_syncRoot)
    {
      // Stamped before the empty-reply check, so a failed query still waits the full retry
      // interval before another is sent.
      _lastSettingsQueryTime = DateTime.Now;
      _isRequesting = false;
      if (ss == null || ss.Count == 0)
        return;

      object val = null;
      foreach (var val1 in ss)
      {
        val = val1.Value;//обработка только первого
        break;
      }

      if (val == null)
        return;
      _lastSettingsQueryTime = DateTime.Now;

      ChannelSettings settings = (ChannelSettings)val;
      _alerts = settings.Alerts;
      _isUpdateRequired = true;
      // When the first alert's method matches none of the three checked here, or there are no
      // alerts, MethodCode keeps its earlier value.
      if (_alerts.Count > 0)
      {
        if (_alerts[0].PCMethod == PeopleCountingMethod.optical_flow_move_count)
          MethodCode = "ofmc";
        if (_alerts[0].PCMethod == PeopleCountingMethod.optical_flow_cross_line)
          MethodCode = "ofcv";
        if (_alerts[0].PCMethod == PeopleCountingMethod.tracker)
          MethodCode = "tr";
      }
    }
  }

  /// <summary>
  /// Same pattern as QueryAlgorithm, but sends get_counter_settings and expects a GeneralSettings
  /// reply holding the reset period and zero time.
  /// </summary>
  void QueryGeneralSettings(Object state)
  {
    ChannelCommands.CommandArgs cmdParam = (ChannelCommands.CommandArgs)state;
    var ss = _clientToolSet.SendChannelsCommand(typeof(PeopleCountingAnalyst).GUID, cmdParam.ChannelIds, cmdParam.Parameter);
    lock (_syncRoot)
    {
      _lastSettingsQueryTime = DateTime.Now;
      _isRequesting = false;
      if (ss == null || ss.Count == 0)
        return;

      object val = null;
      foreach (var val1 in ss)
      {
        val = val1.Value;//обработка только первого
        break;
      }

      if (val == null)
        return;
      _lastSettingsQueryTime = DateTime.Now;

      GeneralSettings settings = (GeneralSettings)val;
      // The period is replaced first, and the zero time from the reply is taken only if the new
      // period is not None.
      _countingPeriod = settings.CountingPeriod;
      if (_countingPeriod.RPType != CntResetPeriodType.None)
        _zeroTime = settings.ZeroCountingTime;
      _isUpdateRequired = true;
    }
  }

  /// <summary>
  /// Called from ProcessEvent while _id is Empty. It returns true once after a reply has raised
  /// _isUpdateRequired, clearing the flag, and that is what makes ProcessEvent store the channel
  /// id. Otherwise, when no request is running and the interval has passed, it queues both queries
  /// and returns false. For example: the first event queues the queries because the last query time
  /// is MinValue; events while they run return false; the first event after a reply returns true.
  /// </summary>
  bool CheckAndSetMaxRetryTimeUpdateZoneSettings(Guid channelId)
  {
    bool isRequesting, isUpdateRequired;
    DateTime lastSnapshot;
    // The flags are copied under the lock and the decisions are made on the copies. A reply that
    // lands in between is picked up on the next call.
    lock (_syncRoot)
    {
      isRequesting = _isRequesting;
      isUpdateRequired = _isUpdateRequired;
      lastSnapshot = _lastSettingsQueryTime;
    }
    //Если метод уже вызван...
    if (isRequesting)
      return false;
    //метод не вызывался и первый вызов...
    if (isUpdateRequired)
    {
      lock (_syncRoot)
      {
        _isUpdateRequired = false;
      }

      return true;
    }
    //запускаем по таймеру
    if (DateTime.Now < lastSnapshot + _settingsRetryInterval)
      return false;

    // Both commands target only the channel passed in.
    var l = new List<Guid>() { channelId };
    Command cmd = new Command(CommandType.get_settings);
    ChannelCommands.CommandArgs param = new ChannelCommands.CommandArgs(l, cmd, channelId);
    // _isRequesting is set only if the work item was queued, so a failed queue does not block the
    // next retry. The lock is held while queuing, so the query cannot clear the flag before it is
    // set.
    lock (_syncRoot)
    {
      if (System.Threading.ThreadPool.QueueUserWorkItem(QueryAlgorithm, param))
      {
        _isRequesting = true;
      }
    }

    cmd = new Command(CommandType.get_counter_settings);
    param = new ChannelCommands.CommandArgs(l, cmd, channelId);
    lock (_syncRoot)
    {
      if (System.Threading.ThreadPool.QueueUserWorkItem(QueryGeneralSettings, param))
      {
        _isRequesting = true;
      }
    }
    // Queuing never yields true directly; true comes only on a later call, after a reply has
    // arrived.
    return false;
  }

  /// <summary>
  /// Called for each counting event once the counters are initialized. When a reset period is
  /// active and the event is later than zero time plus one period, the zero time is snapped forward
  /// and the counters are rebuilt with this event's totals as the base. For example, a zero time of
  /// 00:00, a 24 h period and an event at 00:10 the next day start a new period at that day's
  /// 00:00.
  /// </summary>
  bool CheckAndSetZeroTime(DateTime t, PeopleCountingEvent ev)
  {
    var currentZeroTime = TimeZoneInfo.ConvertTimeToUtc(_zeroTime, _localTimeZoneInfo);

    if (_countingPeriod.RPType != CntResetPeriodType.None && 
        _countingPeriod.Period != new TimeSpan(0) && 
        currentZeroTime + _countingPeriod.Period < t)
    {
      SetNewZeroTime(t, _countingPeriod, _id);
      SetStartCountersAsync(ev.EventTime.ToUniversalTime(), ev);

      return true;
    }

    return false;
  }

  /// <summary>
  /// Set from the critical-fps event. While it is true, DrawFps shows the low-frame-rate warning
  /// using _fps.
  /// </summary>
  private bool _isEnabledActiveContours = false;
  private double _fps = 10;
  

  /// <summary>
  /// Events with an Empty channel id are dropped. Settings queries are driven by incoming events
  /// until _id is set. Each type branch returns after handling, so an event is handled by the first
  /// type it matches.
  /// </summary>
  public override void ProcessEvent(Guid channelId, Gardalor.RealTimeFrameProviding.RawEvent chEv, bool isAlarm)
  {
    if (channelId == Guid.Empty)
      return;

    if (_id == Guid.Empty)
    {
      if (CheckAndSetMaxRetryTimeUpdateZoneSettings(channelId))
      {
        _id = channelId;
      }
    }

    NewFrameProcessedEvent ev1 = chEv as NewFrameProcessedEvent;
    if (ev1 != null)
    {
      // Any context still open is closed first. RenderOpen then starts new content for the visual,
      // replacing the previous frame's overlay.
      if (ev1.Begin)
      {
        if (_drawingContext != null)
        {
          _drawingContext.Close();
        }

        _drawingContext = _drawingVisual.RenderOpen();

        DrawZonesThresholds();
      }
      else
      {
        //вывод на экран информации
        ShowCounters();

        //рисуем трек и все дебажные данные
        DrawEvents();

        //рисуем состояние потока
        DrawFps(_fps);
        
        // Closing the context commits this frame's drawing to the visual. Nulling it makes the
        // drawing methods skip work until the next frame begin.
        if (_drawingContext != null)
        {
          _drawingContext.Close();
          _drawingContext = null;
        }
      }
      return;
    }

    PeopleCountingEventRealTimeEvent e2 = chEv as PeopleCountingEventRealTimeEvent;
    if (e2 != null)
    {
      // Real-time events carry increments, which are added to the totals.
      lock (_syncRoot)
      {
        _inCount += e2.InCount;
        _outCount += e2.OutCount;
      }

      return;
    }

    PeopleCountingEvent ev = chEv as PeopleCountingEvent;
    if (ev != null)
    {
      // On the first counting event with a reset period, the zero time is snapped and the counters
      // are rebuilt asynchronously against this event's totals. Without a reset period, the
      // event's totals are taken as the counters directly. The flag is set in both cases.
      if (!_isCountersInitialized)
      {
        if (_countingPeriod.RPType != CntResetPeriodType.None && 
            _countingPeriod.Period != new TimeSpan(0))
        {
          SetNewZeroTime(ev.EventTime.ToUniversalTime(), _countingPeriod, _id);
          SetStartCountersAsync(ev.EventTime.ToUniversalTime(), ev);
        }
        else
        {
          lock (_syncRoot)
          {
            _inCount = ev.InCount;
            _outCount = ev.OutCount;
          }
        }
        _isCountersInitialized = true;
      }
      else
        CheckAndSetZeroTime(ev.EventTime.ToUniversalTime(), ev);

      return;
    }

    TrackAlertZonesUpdateEvent e4 = chEv as TrackAlertZonesUpdateEvent;
    if (e4 != null)
    {
      // Replaces the alert zones drawn at the next frame begin.
      _alerts = e4.Settings;
      return;
    }

    TrackResolveEvent ev3 = chEv as TrackResolveEvent;
    if (ev3 != null)
    {
      // Track events are held until the frame end event, when DrawEvents draws them.
      _pendingEvents.Add(new TrackEventHolder(ev3));
      return;
    }

    PeopleCountingCriticalFpsEvent pcEvent = chEv as PeopleCountingCriticalFpsEvent;
    if (pcEvent != null)
    {
      _isEnabledActiveContours = pcEvent.IsFpsCritical;
      _fps = pcEvent.Fps;
      return;
    }
  }

  /// <summary>
  /// Clears the warning when the frame rate is not critical. Otherwise it builds a two-line message
  /// with the rate rounded to one decimal; for example, 7.46 shows as 7.5.
  /// </summary>
  private void DrawFps(double fps)
  {
    if (!_isEnabledActiveContours)
    {
      _viewModel.WarningText = string.Empty;
      return;
    }
    
    string desc = string.Format(Localization.Strings.Tracker.Visualisator.AlarmLowFpsMsg1, Math.Round(fps,1)) +
      Environment.NewLine + Localization.Strings.Tracker.Visualisator.AlarmLowFpsMsg2;
    _viewModel.WarningText = desc;     
  }

  /// <summary>
  /// Joins the last blob's objects from the last one to the first, so n objects give n−1 segments.
  /// Fewer than two objects draw nothing. The pen colour is opaque red (R 255, G 0, B 0), 2 wide.
  /// </summary>
  private void DrawDebug(TrackResolveEvent ev)
  {
    if (ev == null)
      return;

    var l = ev.Track.LastBlob.AllObjects;
    if (l == null || l.Count < 2) //нечего показывать
      return;

    double width = DrawPanel.PanelWidth;
    double height = DrawPanel.PanelHeight;

    var clrBlue = new System.Windows.Media.Color() { A = 255, B = 0, R = 255, G = 0 };
    Pen penBlue = new Pen(new System.Windows.Media.SolidColorBrush(clrBlue), 2);

    var prev = l[l.Count - 1];
    for (int i = l.Count - 2; i >= 0; --i)
    {
      var curr = l[i];

      DrawLine(prev, curr, width, height, penBlue);

      prev = curr;
    }
  }

  /// <summary>
  /// Draws nothing unless a context is open and the track menu item is checked. Both event types
  /// are passed to DrawDebug.
  /// </summary>
  private void DrawAlertEvent(Gardalor.RealTimeFrameProviding.RawEvent evnt)
  {
    if (_drawingContext == null)
    {
      return;
    }

    if (!((MenuItem)_showTracks).IsChecked)
      return; //Не отображать отладочные треки

    TrackResolveExEvent e_ex = evnt as TrackResolveExEvent;
    if (e_ex != null)
    {
      DrawDebug(e_ex);
      return;
    }

    TrackResolveEvent e = evnt as TrackResolveEvent;
    if (e != null)
    {
      DrawDebug(e);
      return;
    }
  }

  /// <summary>
  /// Walking backwards lets RemoveAt drop each item without shifting the unvisited ones. The list
  /// is emptied every frame, even when nothing is drawn.
  /// </summary>
  private void DrawEvents()
  {
    for (int i = _pendingEvents.Count - 1; i >= 0; --i)
    {
      var k = _pendingEvents[i];

      DrawAlertEvent(k.Event);
      _pendingEvents.RemoveAt(i);
    }
  }

  /// <summary>
  /// Looks the channel up in the configuration and returns true if its first alert uses either
  /// optical-flow method. It returns false when the channel is not found, when the settings are not
  /// ChannelSettings, or when reading them throws; the exception is logged.
  /// </summary>
  private bool IsChanelOfOpticalFlowMethod(Guid chanelId)
  {
    bool result = false;
    try
    {
      var configReader = _clientToolSet.ConfigReader;
      var chenells = configReader.GetChannels();
      foreach (var chenell in chenells)
      {
        if (chenell.Id == chanelId)
        {
          PluginSettings pluginSettings = configReader.GetFullPluginSettingsForChannel(_pluginId, chenell.Id);
          ChannelSettings settings = pluginSettings.channelSpecificSettings as ChannelSettings;
          if (settings != null)
            result = ((settings.Alerts[0].PCMethod == PeopleCountingMethod.optical_flow_move_count) || (settings.Alerts[0].PCMethod == PeopleCountingMethod.optical_flow_cross_line));
          return result;
        }
      }
    }
    catch (Exception ex)
    {
      Log.LogHelper.TraceError(ex, "Ошибка при определении, используется ли метод подсчета посетителей на основе оптического потока");
    }
    return result;

  }

  #endregion

  #region Полезные классы
  /// <summary>
  /// Carries the channel list, the search window and the base totals to the thread-pool handler.
  /// Bases of zero select the archive lookup of the end total.
  /// </summary>
  private class CountersSearchRequest
  {
    public readonly List<Guid> ChannelIds;
    public readonly DateTime EndTime;
    public readonly DateTime StartTime;
    public long InCountBase;
    public long OutCountBase;

    public CountersSearchRequest(List<Guid> ls, System.DateTime startTime, System.DateTime endSearchTime, long cIn, long cOut)
    {
      ChannelIds = ls;
      EndTime = endSearchTime;
      InCountBase = cIn;
      OutCountBase = cOut;
      StartTime = startTime;
    }
  }
  #endregion

  /// <summary>
  /// Wraps a track event held until the next frame end.
  /// </summary>
  private class TrackEventHolder
  {
    public TrackEventHolder(Gardalor.RealTimeFrameProviding.RawEvent evnt)
    {
      Event = evnt;
    }

    public Gardalor.RealTimeFrameProviding.RawEvent Event
    {
      get;
    }
  }

  private readonly DrawingVisual _drawingVisual = new DrawingVisual();

  /// <summary>
  /// Guards the counters and the request flags shared by the event path and the thread-pool work.
  /// </summary>
  private readonly object _syncRoot = new object();
  /// <summary>
  /// MinValue lets the first check query at once, without waiting for the retry interval.
  /// </summary>
  private DateTime _lastSettingsQueryTime = DateTime.MinValue;
  private bool _isRequesting; //идет запрос
  private bool _isUpdateRequired; //надо реагировать на обновление данных

  /// <summary>
  /// Filled and drained only on the ProcessEvent path, so it is not locked.
  /// </summary>
  private readonly List<TrackEventHolder> _pendingEvents = new List<TrackEventHolder>();
  /// <summary>
  /// Set from the first alert's counting method when a settings reply arrives, and empty until
  /// then.
  /// </summary>
  public string MethodCode = "";

  private bool _isOpticalFlowChannel = false;


  /// <summary>
  /// Captured once and used in both directions for _zeroTime, so each conversion and its reverse
  /// use the same zone.
  /// </summary>
  private readonly System.TimeZoneInfo _localTimeZoneInfo = System.TimeZoneInfo.Local;
  private long _inCount = 0;
  private long _outCount = 0;
  private PeopleCountingVariant _pcVariant;

  /// <summary>
  /// Set on the first counting event. ShowCounters waits for it before displaying anything.
  /// </summary>
  private bool _isCountersInitialized = false;

  /// <summary>
  /// The line toggle is always switched on. The track toggle is switched on only on channels not
  /// counted by optical flow. Both handlers run so that the parameters follow the menu state.
  /// </summary>
  protected override void ResetToDefaults()
  {
    ((MenuItem)_showLine).IsChecked = true;
    OnShowLineChanged(null);
    if (!_isOpticalFlowChannel)
    {
      ((MenuItem)_showTracks).IsChecked = true; 
    }
    OnShowTracksChanged(null);
  }
}
