/*
 * Registers a plugin with the host and supplies its two parts: an analyst client that edits
 * per-channel settings in a modal dialog, and a real-time visualiser tied to that client through a
 * GUID dependency. In SetSettings, the stored channel settings (or defaults) go into the editor
 * view model; only a confirmed dialog replaces them. The visualiser gets events through
 * ProcessEvent, keeps the latest fire and smoke rectangles with their arrival times, and redraws
 * one shared DrawingVisual on each event. InitializeVisualiser must run before any event or menu
 * toggle, because it attaches the visual and sets _visualiserParams, which the menu actions and
 * Redraw read.
 */
using Gardalor;
using Gardalor.Analysis;
using Gardalor.GUI;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;
using SmokeFireDetectorLogic;
using Localization;

[Guid("29962209-E2C7-4B0A-AC2A-A1581FD4EE4F")]
class SmokeFireDetectorPlugin : IPlugin
{
  public Guid Id
  {
    get { return new Guid("29962209-E2C7-4B0A-AC2A-A1581FD4EE4F"); }
  }

  public string Name
  {
    get { return "SmokeFireDetector.Client"; }
  }

  public string Vendor
  {
    get { return "Contoso Systems"; }
  }

  public void Initialize(IPluginHost host)
  {
    PluginServices.Initialize(host);

    // The dependency GUID is the one on SmokeFireAnalystClient's Guid attribute, which ties this
    // visualiser to that analyst client.
    List<Guid> dependencies = new List<Guid> { Guid.Parse("F41B3543-2738-4D8B-9FCE-E2399A7E9220") };
    host.RegisterRTVisualizer(typeof(SmokeFireVisualiser), dependencies);

    host.RegisterAnalystClient(typeof(SmokeFireAnalystClient));
  }
}

[Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
[PluginHasSettings]
[PluginGUILocalizedName("Plugins.SmokeFireDetector.PluginName")]
class SmokeFireAnalystClient : IVideoAnalystClient
{
  /// <summary>
  /// Returns a new PluginSettings only when the dialog is confirmed; on cancel or close it returns
  /// the very object it was given.
  /// </summary>
  public PluginSettings SetSettings(
    Guid channelId,
    ISettingsHost settingsHost,
    PluginSettings settings,
    object decodingService,
    IPluginClientToolSet pluginClientToolSet)
  {
    // A missing value or a value of another type falls back to defaults, so the editor still gets
    // settings to show.
    SmokeFireDetectorSettings chSettings = settings.channelSpecificSettings as SmokeFireDetectorSettings
                                           ?? SmokeFireDetectorSettings.GetDefaultSettings();

    IChannelSettings settingsInfo = settingsHost.GetChannelSettingsInfo();
    bool motionDetectorEnabled = false;
    // A null settings info and a null ChannelSettings both leave the flag false.
    if (settingsInfo?.ChannelSettings != null)
    {
      motionDetectorEnabled = settingsInfo.ChannelSettings.IsMotionDetectorEnabled;
    }
    SmokeFireDetector.Client.Configurator.SmokeFireSettingsEditorVm vm = new SmokeFireDetector.Client.Configurator.SmokeFireSettingsEditorVm(settingsHost, chSettings, motionDetectorEnabled);

    SmokeFireDetector.Client.Configurator.SmokeFireDetectorSettingsEditor win = new SmokeFireDetector.Client.Configurator.SmokeFireDetectorSettingsEditor {
      DataContext = vm,
      Owner = System.Windows.Application.Current?.Windows.OfType<System.Windows.Window>().SingleOrDefault(x => x.IsActive)
    };
    bool? dlgResult = win.ShowDialog();
    // ShowDialog returns false or null unless DialogResult was set to true, which the editor's OK
    // handler does after its checks pass.
    if (dlgResult.HasValue && dlgResult.Value)
    {
      // Only the channel part is replaced; generalSettings are carried over from the input
      // unchanged.
      return new PluginSettings { channelSpecificSettings = vm.GetSettings(), generalSettings = settings.generalSettings };
    }
    return settings;
  }

  public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
  {
    return SettingsCloner.DeepCopy(channelSpecificSettings);
  }

  public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
  {
    // Returns an empty list whatever the settings hold.
    return new List<VideoAnalystZone>();
  }

  public bool NeedFrameDecodingService()
  {
    return false;
  }
}

class SmokeFireVisualiser : PluginVisualiser
{
  private readonly RectScaler _rectScaler;
  private readonly System.Windows.Media.DrawingVisual _visual;

  private readonly System.Windows.Media.Pen _pen;
  private readonly System.Windows.Media.Brush _brush;
  private readonly System.Windows.Media.Typeface _typeface;
  private IDrawingPanel _drawingPanel;
  /// <summary>
  /// Rectangles are kept in panel-relative units, since DrawObject multiplies them by the panel
  /// size; null until the first event of that kind.
  /// </summary>
  private List<System.Windows.Rect> _fireRects;
  private List<System.Windows.Rect> _smokeRects;
  private DateTime _lastFireTime;
  private DateTime _lastSmokeTime;

  /// <summary>
  /// A rectangle is drawn only while less than this much time has passed since its kind was last
  /// updated.
  /// </summary>
  private readonly TimeSpan _displayDuration = TimeSpan.FromSeconds(10);
  private readonly NotificationPanel _notificationPanel;
  private readonly NotificationPanelViewModel _notificationPanelVm;
  /// <summary>
  /// The same object stored in the host's ParamsRef, so the menu toggles write straight into the
  /// host-held parameters.
  /// </summary>
  private VisualiserParams _visualiserParams;
  private MenuAction _showFireAction;
  private MenuAction _showSmokeAction;

  public SmokeFireVisualiser(Guid visualizerId) :
    base(visualizerId)
  {
    _visual = new System.Windows.Media.DrawingVisual();
    _rectScaler = new RectScaler();

    // The one red brush colours both the rectangle outline (through _pen) and the caption text.
    _brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
    _pen = new System.Windows.Media.Pen(_brush, 2);
    _typeface = new System.Windows.Media.Typeface(GUISDK.Themes.StyleDictionary.RegularFontFamily.Source);
    _lastFireTime = DateTime.MinValue;
    _lastFireTime = DateTime.MinValue;

    _notificationPanel = new NotificationPanel();
    _notificationPanelVm = new NotificationPanelViewModel();
    _notificationPanel.DataContext = _notificationPanelVm;
  }

  public override System.Windows.Media.DrawingVisual GetVisual()
  {
    return _visual;
  }

  public override void InitializeVisualiser(Guid channelId, IPluginClientToolSet clientToolSet, IPluginVisualizerSet pluginVisualizerSet)
  {
    base.Initialize(channelId, clientToolSet, pluginVisualizerSet);

    _drawingPanel = pluginVisualizerSet.DrawingPanel;
    _drawingPanel.AddVisual(_visual);

    ControlsContrainer.Children.Add(_notificationPanel);
    ControlsContrainer.SizeChanged += OnControlsContainerSizeChanged;

    PluginVisualizerParams visParams = pluginVisualizerSet.VisualizeParams;
    // Creates the parameters only when the host holds none yet; otherwise the existing ones are
    // reused.
    visParams.ParamsRef = visParams.ParamsRef ?? new VisualiserParams();
    _visualiserParams = (VisualiserParams)visParams.ParamsRef;
    // Must come after _visualiserParams is set, because the menu items read DrawFire and DrawSmoke
    // for their initial check state.
    CreateMenuActions();
  }

  public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
  {
    // In archive mode only alarm events count, each giving one rectangle; in live mode
    // visualisation, debug and status events are handled, and each event goes to one handler at
    // most.
    if (ArchiveMode)
    {
      if (chEv is FireAlarmEvent)
        ProcessAlarmEvent(chEv as FireAlarmEvent);
      if (chEv is SmokeAlarmEvent)
        ProcessAlarmEvent(chEv as SmokeAlarmEvent);
    }
    else
    {
      if (chEv is SmokeFireVisualisationEvent)
      {
        ProcessVisualisationEvent(chEv as SmokeFireVisualisationEvent);
        return;
      }

      if (chEv is FireDebugEvent)
      {
        _notificationPanelVm?.HandleFireDebugEvent(chEv as FireDebugEvent);
        return;
      }

      if (chEv is StatusEvent)
      {
        _notificationPanelVm.HandleStatusEvent(chEv as StatusEvent);
      }
    }
  }

  public override void Clear()
  {
    // Opening and at once closing the render context replaces the visual's content with nothing,
    // wiping fire and smoke rectangles alike.
    _visual.RenderOpen().Close();
  }

  void Redraw()
  {
    using (System.Windows.Media.DrawingContext dc = _visual.RenderOpen())
    {
      // Archive mode ignores the menu toggles and always draws both kinds.
      if (ArchiveMode || (_visualiserParams != null && _visualiserParams.DrawFire))
      {
        // Example: rectangles received at t=0 are drawn by a redraw at t=9 but skipped at t=11.
        // Redraw runs only on events here, so expired rectangles stay visible until the next
        // Redraw or Clear.
        if (_fireRects != null && DateTime.Now - _lastFireTime < _displayDuration)
        {
          foreach (System.Windows.Rect rect in _fireRects)
            DrawObject(dc, rect, Strings.Plugins.SmokeFireDetector.FireEventName);
        }
      }

      if (ArchiveMode || (_visualiserParams != null && _visualiserParams.DrawSmoke))
      {
        if (_smokeRects != null && DateTime.Now - _lastSmokeTime < _displayDuration)
        {
          foreach (System.Windows.Rect rect in _smokeRects)
            DrawObject(dc, rect, Strings.Plugins.SmokeFireDetector.SmokeEventName);
        }
      }
    }
  }

  private void DrawObject(System.Windows.Media.DrawingContext drawingContext, System.Windows.Rect rect, string objectCaption)
  {
    const double cPadding = 4d;
    double panelWidth = DrawPanel.PanelWidth;
    double panelHeight = DrawPanel.PanelHeight;
    double fontSize = _rectScaler.GetFontSize(panelWidth);

    // Skips rectangles with a negative origin or a zero or negative size; the right and bottom
    // edges are not checked.
    if (!(rect.X >= 0 && rect.Y >= 0 && rect.Width > 0 && rect.Height > 0))
      return;

    // Example: (0.25, 0.5, 0.1, 0.2) on an 800×600 panel becomes (200, 300, 80, 120) in pixels.
    var pluginVisualizerRect = new System.Windows.Rect(rect.X * panelWidth, rect.Y * panelHeight, rect.Width * panelWidth, rect.Height * panelHeight);
    drawingContext.DrawRectangle(null, _pen, pluginVisualizerRect);

    System.Windows.Point textPoint = new System.Windows.Point(pluginVisualizerRect.Left + cPadding, pluginVisualizerRect.Top + cPadding);
    var fmtTxt = new System.Windows.Media.FormattedText(objectCaption,
      System.Globalization.CultureInfo.CurrentCulture,
      System.Windows.FlowDirection.LeftToRight,
      _typeface,
      Math.Round(fontSize),
      _brush
    );
    // The text is built either way but drawn only when the scaler allows text at this panel width.
    if (_rectScaler.CanDrawText(panelWidth))
    {
      drawingContext.DrawText(fmtTxt, textPoint);
    }
  }

  void ProcessVisualisationEvent(SmokeFireVisualisationEvent visualisationEvent)
  {
    // An empty list leaves the previous rectangles and time in place, so a detection stays visible
    // for up to 10 seconds after the last non-empty event.
    if (visualisationEvent.FireRects.Count > 0)
    {
      // ToList makes a new list, so later changes to the event's collection do not affect what is
      // drawn.
      _fireRects = visualisationEvent.FireRects.ToList();
      _lastFireTime = DateTime.Now;
    }

    if (visualisationEvent.SmokeRects.Count > 0)
    {
      _smokeRects = visualisationEvent.SmokeRects.ToList();
      _lastSmokeTime = DateTime.Now;
    }
    Redraw();
  }

  void ProcessAlarmEvent(FireAlarmEvent fireAlarmEvent)
  {
    // Each alarm replaces any earlier fire rectangles with its single rectangle.
    _fireRects = new List<System.Windows.Rect>() { fireAlarmEvent.Rect };
    _lastFireTime = DateTime.Now;
    Redraw();
  }

  void ProcessAlarmEvent(SmokeAlarmEvent smokeAlarmEvent)
  {
    _smokeRects = new List<System.Windows.Rect>() { smokeAlarmEvent.Rect };
    _lastSmokeTime = DateTime.Now;
    Redraw();
  }

  private void OnControlsContainerSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
  {
    var panel = (System.Windows.Controls.Panel)sender;
    if (panel == null)
      return;
    // Below 370 pixels the panel is hidden; at 400 pixels it is shown at the container's height
    // and 370 pixels wide.
    if (panel.ActualWidth < 370)
    {
      _notificationPanel.Visibility = System.Windows.Visibility.Hidden;
      return;
    }

    _notificationPanel.Visibility = System.Windows.Visibility.Visible;
    _notificationPanel.Height = panel.ActualHeight;
    _notificationPanel.Width = panel.ActualWidth - 30;
  }

  private void CreateMenuActions()
  {
    _showFireAction = new MenuAction(null)
    {
      IsPlugin = true,
      IsCheckable = true,
      IsChecked = _visualiserParams.DrawFire,
      Header = Strings.Plugins.SmokeFireDetector.ShowFireEvents,
      Command = new RelayCommand(OnShowFireToggled)
    };

    _showSmokeAction = new MenuAction(null)
    {
      IsPlugin = true,
      IsCheckable = true,
      IsChecked = _visualiserParams.DrawSmoke,
      Header = Strings.Plugins.SmokeFireDetector.ShowSmokeEvents,
      Command = new RelayCommand(OnShowSmokeToggled)
    };

    // Parent entry in the channel menu that holds both toggles.
    var sfdUsActn = new MenuAction(MenuActionCategories.Channel, 0x7ffffffe, null)
    {
      Header = Strings.Plugins.SmokeFireDetector.PluginName,
      IsPlugin = true
    };
    sfdUsActn.Items.Add(_showFireAction);
    sfdUsActn.Items.Add(_showSmokeAction);

    RegisterPluginMenuAction(sfdUsActn);
  }

  private void OnShowFireToggled(object parameter)
  {
    // Reads the item's check state after the click has toggled it. Clear wipes both kinds, and
    // turning a kind back on shows nothing until the next event triggers a redraw.
    _visualiserParams.DrawFire = ((System.Windows.Controls.MenuItem)_showFireAction).IsChecked;
    if (!_visualiserParams.DrawFire)
      Clear();
  }

  private void OnShowSmokeToggled(object parameter)
  {
    _visualiserParams.DrawSmoke = ((System.Windows.Controls.MenuItem)_showSmokeAction).IsChecked;
    if (!_visualiserParams.DrawSmoke)
      Clear();
  }
}
