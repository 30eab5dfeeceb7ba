/*
 * Draws people-counting overlays and counters for one channel in the live view, and drives that
 * channel through ChannelCommandSender. Initialize connects the renderer to the drawing panel,
 * adds the counters control, registers the menu and asks for the debug status. ProcessEvent then
 * reacts to each incoming event: it repeats the counters and line requests until their first
 * answer, forwards visuals and depth maps to OverlayRenderer, and sends EnableVisuals when a flag
 * asks for it. Menu clicks and a quick burst of mouse presses set flags that the next event acts
 * on. In archive mode the constructor, Initialize and ProcessEvent stop early.
 */
using GUISDK.Helpers;
using GUISDK.Controls;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using PeopleCounting3D.Client;
using PeopleCounting3D.Common;
using PeopleCounting3D.Common.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Gardalor.Analysis.TrackerNS;

public sealed class PeopleCountingVisualiser : PluginVisualiser
{
    #region Fields

    private readonly ChannelCommandSender _renderService;
    private readonly OverlayRenderer _overlayRenderer;
    private readonly CountersControl _countersControl;
    private readonly PeopleCountingMetricVm _pcMetricsViewModel;
    
    /// <summary>
    /// These two stay false until the first CountersUpdatedEvent or LineCoordinatesChangedEvent
    /// arrives, and while they are false every ProcessEvent call sends the matching request again.
    /// </summary>
    private bool _isCountersParamMessageSent;
    private bool _isLineParamMessageSent;
    /// <summary>
    /// Clear sets this so that the next ProcessEvent clears the overlay once before drawing.
    /// </summary>
    private bool _isFirstDrawAfterArchive;
    /// <summary>
    /// Becomes true at the first VisualsUpdatedEvent, which is when the show flags are first copied
    /// into the renderer.
    /// </summary>
    private bool _shouldEnableVisuals;
    /// <summary>
    /// When true, the next ProcessEvent sends EnableVisuals and resets it. It is set when visuals
    /// are already shown at Initialize, on a menu toggle that leaves trajectories or contours on,
    /// and on KeepAliveDueEvent while they are shown.
    /// </summary>
    private bool _isDebugStateSent;
    private VisualizerParams _visualizerParam;
    /// <summary>
    /// The last trajectories and contours from a VisualsUpdatedEvent, kept so that resizes and
    /// depth-map updates can redraw them.
    /// </summary>
    private Contour[] _contours;
    private Trajectory[] _trajectories;
    /// <summary>
    /// The latest depth map. A resize, a mouse press or Clear drops it, so later redraws leave it
    /// out until the next debug event.
    /// </summary>
    private ImageData _depthMap;
    private const int DEBUG_CLICK_COUNT = 10;
    /// <summary>
    /// Volatile because the timer zeroes it from Elapsed, which System.Timers.Timer raises on a
    /// thread-pool thread.
    /// </summary>
    private volatile int _leftButtonStack;
    private readonly System.Timers.Timer _timer;
    private readonly DepthMapSettingsViewModel _debugParams;
    private readonly DrawingVisual _drawingVisual;

    #endregion

    #region ppublic fields
    public override DrawingVisual RenderVisual => _drawingVisual;

    /// <summary>
    /// True only when a params object exists and shows trajectories or contours; the line alone
    /// does not count.
    /// </summary>
    private bool _isShowVisualsEnabled =>
        _visualizerParam != null && (_visualizerParam.ShowTrajectories || _visualizerParam.ShowContours);
    #endregion

    public PeopleCountingVisualiser(Guid channelId) : base(channelId)
    {
        // In archive mode every field built below stays null, which is why Release checks for
        // null.
        if (ArchiveMode) return;

        _renderService = new ChannelCommandSender(channelId);
        _overlayRenderer = new OverlayRenderer();
        _countersControl = new CountersControl();
        _pcMetricsViewModel = new PeopleCountingMetricVm();
        _shouldEnableVisuals = false;

        // One-shot timer whose Elapsed handler zeroes the press counter one second after it is
        // started.
        _timer = new System.Timers.Timer(1000) {AutoReset = false};
        _timer.Elapsed += TimerOnElapsed;
        _debugParams = new DepthMapSettingsViewModel();
        _debugParams.StartDepthMapReceiveCallback += DebugParamsOnStartDepthMapReceive;
        _debugParams.StopDebugCallback += DebugParamsOnStopDebug;
    }

    public override void Initialize(Guid channelId, IPluginClientToolSet cToolSet, IPluginVisualizerSet pluginVisualizerSet)
    {
        base.Initialize(channelId, cToolSet, pluginVisualizerSet);
        if (ArchiveMode) return;

        // Reuses the VisualizerParams kept in the visualizer set and creates it on first use, so
        // the menu toggles write into that shared object.
        var pluginVisualizerParams = pluginVisualizerSet.VisualizeParams;

        if (pluginVisualizerParams.ParamsRef == null)
            pluginVisualizerParams.ParamsRef = new VisualizerParams();

        _visualizerParam = (VisualizerParams) pluginVisualizerParams.ParamsRef;

        // If visuals are already on, the first event that arrives sends EnableVisuals.
        if (_isShowVisualsEnabled)
            _isDebugStateSent = true;

        _renderService.Initialize(cToolSet, channelId);
        _overlayRenderer.AttachToPanel(
            pluginVisualizerSet.DrawingPanel);

        InitializeView();
        RegisterMenu();

        ControlsContrainer.SizeChanged += ControlsContrainerOnSizeChanged;
        ControlsContrainer.PreviewMouseDown += ControlsContrainer_PreviewMouseDown;

        // If a DebugStatus event with debug enabled arrives later, ProcessEvent adds the debug
        // menu.
        _renderService.RequestDebugStatus();
    }

    private void ControlsContrainerOnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        var controlsContrainer = (Panel) sender;
        if (controlsContrainer == null)
            return;
        // Below 370 px of width the counters are hidden. Otherwise they fill the width and the
        // height minus 30, so an 800×600 panel gives an 800×570 control.
        if (controlsContrainer.ActualWidth < 370)
        {
            _countersControl.Visibility = Visibility.Collapsed;
            return;
        }

        _countersControl.Visibility = Visibility.Visible;
        _countersControl.Height = controlsContrainer.ActualHeight - 30;
        _countersControl.Width = controlsContrainer.ActualWidth;

        // The depth map is dropped, and the cached trajectories and contours are drawn again at a
        // fixed opacity of 230.
        _depthMap = null;
        _overlayRenderer.Render(_trajectories, _contours, _depthMap, 230);
    }

    private void RegisterMenu()
    {
        // Each checkable item starts from the saved flag, and its handler inverts that flag and
        // passes it to the renderer.
        var showTrajectoriesMenuAction = new MenuAction
        {
            IsCheckable = true,
            Header = Localization.Strings.Plugins.PeopleCounting3D.ShowTrajectories,
            IsChecked = _visualizerParam.ShowTrajectories,
            Command = new RelayCommand(OnShowTrajectoriesActionClick)
        };

        var showContoursMenuAction = new MenuAction()
        {
            IsCheckable = true,
            Header = Localization.Strings.Plugins.PeopleCounting3D.ShowContours,
            IsChecked = _visualizerParam.ShowContours,
            Command = new RelayCommand(OnShowContoursActionClick)
        };

        var menuActionLine = new MenuAction()
        {
            IsCheckable = true,
            Header = Localization.Strings.Plugins.PeopleCounting3D.ShowLine,
            IsChecked = _visualizerParam.ShowLine,
            Command = new RelayCommand(OnShowLineActionClick)
        };

        var menuAction = new MenuAction(3, int.MaxValue - 1)
        {
            Header = Localization.Strings.Plugins.PeopleCounting3D.Pc3DTitle, IsPlugin = true
        };
        menuAction.Items.Add(showTrajectoriesMenuAction);
        menuAction.Items.Add(showContoursMenuAction);
        menuAction.Items.Add(menuActionLine);

        RegisterPluginMenuAction(menuAction);
    }

    private void RegisterDebugMenu()
    {
        // The debug item's look comes from a template in the client assembly's resources.
        var resource =
            new ResourceDictionary
            {
                Source =
                    new Uri("pack://application:,,,/PeopleCounting3D.Client;component/GUI/MenuItemTemplate.xaml",
                        UriKind.RelativeOrAbsolute)
            };
        var debugMenuItem = new MenuAction
        {
            IsCheckable = false, Template = (ControlTemplate) resource["MenuItemTemplate"]
        };
        // ApplyTemplate builds the template's visual tree now, so the search below can find the
        // DebugMenuControl and bind it to _debugParams.
        debugMenuItem.ApplyTemplate();
        AncestorHelper.GetChildOfType<DebugMenuControl>(debugMenuItem).DataContext = _debugParams;
        
        // Runs for each DebugStatus event that reports debug enabled.
        var menuAction = new MenuAction(3, int.MaxValue - 1) {Header = @"PC3D Debug", IsPlugin = true};
        menuAction.Items.Add(debugMenuItem);
        RegisterPluginMenuAction(menuAction);
    }

    /// <summary>
    /// Fires one second after the last press and ends the burst.
    /// </summary>
    private void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e) =>
        _leftButtonStack = 0;

    private void ControlsContrainer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        _leftButtonStack++;

        // Ten presses within a second of each other turn debug on. The counter then starts again
        // from zero, so one burst sends ChangeDebugStatus(true) and adds one notice.
        if (_leftButtonStack >= DEBUG_CLICK_COUNT)
        {
            _leftButtonStack = 0;
            _renderService.ChangeDebugStatus(true);
            var textBox = new TextBlock
            {
                Text = @"Debug enabled! Please, restart client app.", Background = new SolidColorBrush(Colors.White)
            };
            ControlsContrainer.Children.Add(textBox);
        }

        // Restarting the one-shot timer on every press keeps the count alive only while presses
        // keep coming.
        _timer.Stop();
        _timer.Start();
        _depthMap = null;
    }

    private void InitializeView()
    {
        _countersControl.DataContext = _pcMetricsViewModel;

        // The counters always start with the default variant.
        _pcMetricsViewModel.PeopleCountingVariant = default(PeopleCountingVariant);
        ControlsContrainer.Children.Add(_countersControl);
    }

    /// <summary>
    /// Copies the three show flags into the renderer; this runs once, at the first
    /// VisualsUpdatedEvent.
    /// </summary>
    private void DoOnParamsSet()
    {
        _overlayRenderer.ShowContours = _visualizerParam.ShowContours;
        _overlayRenderer.ShowTrajectories = _visualizerParam.ShowTrajectories;
        _overlayRenderer.ShowLine = _visualizerParam.ShowLine;
    }

    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        if (ArchiveMode) return;

        // Reset straight away, so one raised flag sends EnableVisuals once.
        if (_isDebugStateSent)
        {
            _renderService.EnableVisuals();
            _isDebugStateSent = false;
        }

        if (_isFirstDrawAfterArchive)
        {
            _overlayRenderer.Clear();
            _isFirstDrawAfterArchive = false;
        }

        // These requests go out with every event, whatever its type, until the matching answer
        // arrives.
        if (!_isCountersParamMessageSent)
            _renderService.SendCounters();

        if (!_isLineParamMessageSent)
            _renderService.SendLineCoordinates();

        if (chEv is CountersUpdatedEvent countersUpdatedEvent)
        {
            _isCountersParamMessageSent = true;
            PeopleCount(countersUpdatedEvent.InCount, countersUpdatedEvent.OutCount);
        }

        if (chEv is VisualsUpdatedEvent visualsUpdatedEvent)
        {
            if (!_shouldEnableVisuals)
            {
                DoOnParamsSet();
                _shouldEnableVisuals = true;
            }

            // Draws with the debug opacity first, then caches the new data for later redraws.
            _overlayRenderer.Render(visualsUpdatedEvent.Trajectories,
                visualsUpdatedEvent.Contours, _depthMap, _debugParams.DepthMapOpacity);
            _contours = visualsUpdatedEvent.Contours;
            _trajectories = visualsUpdatedEvent.Trajectories;
        }

        if (chEv is VisualsUpdatedDebugEvent visualsUpdatedDebugEvent)
        {
            // Converts the debug event to an image and redraws it over the cached visuals. When
            // saving is on and a folder is set, the map is written as ticks.png; a timestamp of
            // 638000000000000000 ticks gives 638000000000000000.png.
            _depthMap = visualsUpdatedDebugEvent.ConvertToImageData();
            _overlayRenderer.Render(_trajectories, _contours, _depthMap, _debugParams.DepthMapOpacity);
            if (_debugParams.ShouldSaveDepthMap && !string.IsNullOrEmpty(_debugParams.DepthMapSavePath))
            {
                DepthMapSaver.Save(_depthMap,
                    System.IO.Path.Combine(_debugParams.DepthMapSavePath,
                        $"{_depthMap.Timestamp.Ticks}.png"));
            }
        }

        if (chEv is KeepAliveDueEvent && _isShowVisualsEnabled)
        {
            _isDebugStateSent = true;
        }

        if (chEv is LineCoordinatesChangedEvent lineCoordinatesChangedEvent)
        {
            _overlayRenderer.SetPoints(lineCoordinatesChangedEvent.P1,
                lineCoordinatesChangedEvent.P2);
            // Draws with only the new line points, at a fixed opacity of 230.
            _overlayRenderer.Render(null, null, null, 230);
            _isLineParamMessageSent = true;
        }

        // An empty warning text clears any earlier connection-lost message.
        if (chEv is ConnectionEstablishedEvent)
            _pcMetricsViewModel.WarningText = "";

        if (chEv is ConnectionLostEvent)
        {
            _pcMetricsViewModel.WarningText = Localization.Strings.Plugins.PeopleCounting3D.DmConnectionLost;
        }

        if (chEv is DebugStatus debugStatusEvent && debugStatusEvent.IsDebugEnabled)
            RegisterDebugMenu();
    }

    private void OnShowTrajectoriesActionClick(object sender)
    {
        // Toggling raises the EnableVisuals flag again only if some visual is still on; turning
        // both trajectories and contours off sends nothing.
        _visualizerParam.ShowTrajectories = !_visualizerParam.ShowTrajectories;
        _overlayRenderer.ShowTrajectories = _visualizerParam.ShowTrajectories;
        if (_isShowVisualsEnabled)
            _isDebugStateSent = true;
    }

    private void DebugParamsOnStartDepthMapReceive()
    {
        // Asks for a cut map when ShouldShowCutMap is set, and for a normal map otherwise.
        _renderService.EnableDepthMap(_debugParams.ShouldShowCutMap
            ? DepthMapType.CutMap
            : DepthMapType.NormalMap);
    }

    private void DebugParamsOnStopDebug()
    {
        // Turns debug off on the channel, the reverse of the mouse-burst path.
        _renderService.ChangeDebugStatus(false);
    }

    private void OnShowContoursActionClick(object sender)
    {
        _visualizerParam.ShowContours = !_visualizerParam.ShowContours;
        _overlayRenderer.ShowContours = _visualizerParam.ShowContours;
        if (_isShowVisualsEnabled)
            _isDebugStateSent = true;
    }

    private void OnShowLineActionClick(object sender)
    {
        // The line flag has no part in _isShowVisualsEnabled, so this toggle never sends
        // EnableVisuals.
        _visualizerParam.ShowLine = !_visualizerParam.ShowLine;
        _overlayRenderer.ShowLine = _visualizerParam.ShowLine;
    }

    private void PeopleCount(long inCount, long outCount)
    {
        // The counts reach the view model as decimal strings.
        _pcMetricsViewModel.InPeopleCount = inCount.ToString();
        _pcMetricsViewModel.OutPeopleCount = outCount.ToString();
    }

    public override void Clear()
    {
        // The next ProcessEvent clears the overlay, and until a new debug event arrives the
        // drawing goes without a depth map.
        _isFirstDrawAfterArchive = true;
        _depthMap = null;
    }

    public override void Release()
    {
        // In archive mode the timer and _debugParams are null, so they are skipped. The timer is
        // unsubscribed but not stopped or disposed.
        if (_timer != null)
            _timer.Elapsed -= TimerOnElapsed;
        // Removing a handler that was never added has no effect, which covers archive mode, where
        // Initialize returns before adding these.
        ControlsContrainer.SizeChanged -= ControlsContrainerOnSizeChanged;
        ControlsContrainer.PreviewMouseDown -= ControlsContrainer_PreviewMouseDown;

        if (_debugParams != null)
        {
            _debugParams.StartDepthMapReceiveCallback -= DebugParamsOnStartDepthMapReceive;
            _debugParams.StopDebugCallback -= DebugParamsOnStopDebug;
        }

        _overlayRenderer?.Clear();
        base.Release();
    }
}
