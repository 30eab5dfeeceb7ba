/*
 * Hosts the live face list and a notification panel on a channel's shared drawing canvas, and
 * keeps both in step with incoming face events, server status events and size or selection
 * changes. The constructor creates the two views and their view models, wires view-model events to
 * view methods, and adds both panels to the canvas. Dispose undoes that wiring. DrawFaceEvent
 * turns a face event plus its cached database record into a list item. ShowServerStatus maps
 * status events onto notification flags, progress values and a warning text. The last known canvas
 * size and selection state are kept so that any later resize can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Gardalor.GUI;
using FaceRecognition.Client.Common;
using FaceRecognition.Common;
using FaceRecognition.Events;
using GUISDK.Helpers;
using Localization;
using Strings = Localization.Strings;

namespace FaceRecognition.Client.Visualizing
{
  internal class FaceViewerPanelController : IDisposable
  {
    /// <summary>
    /// Public flags that start true and are turned off together in the constructor for one specific
    /// analyst id.
    /// </summary>
    internal bool IsAgeAvailable = true;
    internal bool IsGenderAvailable = true;
    internal bool IsEmotionAvailable = true;

    private readonly Guid _channelId;
    private readonly Canvas _drawingCanvas;
    private readonly IDrawingPanel _drawingPanel;
    private readonly IFaceContext _faceContext;
    private readonly FaceViewerPanel _faceViewerPanel;
    private readonly FaceViewerPanelVm _faceViewerPanelVm;
    private readonly NotificationPanelVm _notificationPanelVm;
    private readonly NotificationPanel _notificationPanel;
    /// <summary>
    /// Holds the event types whose warning is currently active. Each type is held at most once, and
    /// the set is used to rebuild the warning text on every status event.
    /// </summary>
    private readonly HashSet<Type> _warnings;
    private bool _isSelected;
    /// <summary>
    /// Last canvas size and selection state. They are reused by ApplyFaceVisualizerParams and the
    /// selection handler, and stay zero until the canvas first reports a size.
    /// </summary>
    private double _panelHeight;
    private double _panelWidth;
    private FaceVisualizerParams _visualizerParams;

    public FaceViewerPanelController(Guid channelId, IFaceContext faceContext, Canvas drawingCanvas,
                                     IDrawingPanel drawingPanel, PluginVisualizerParams pluginVisualizerParams)
    {
      _channelId = channelId;
      _drawingCanvas = drawingCanvas;
      _drawingPanel = drawingPanel;
      _faceContext = faceContext;
      // The settings object is shared with the plugin's parameters, so later edits through it
      // reach the plugin as well.
      _visualizerParams = LoadVisualizerParams(pluginVisualizerParams, faceContext.AnalystId);

      var fullScreenController = _faceContext.PluginToolSet.InteractionController.GridCellFullScreenController;
      _faceViewerPanel = new FaceViewerPanel(fullScreenController);
      _notificationPanel = new NotificationPanel();

      _notificationPanelVm = new NotificationPanelVm(_faceContext);
      _notificationPanel.DataContext = _notificationPanelVm;

      _faceViewerPanelVm = new FaceViewerPanelVm(channelId, _faceContext, _faceViewerPanel, _notificationPanelVm);
      _faceViewerPanel.DataContext = _faceViewerPanelVm;

      // These subscriptions point from view-model events to view methods, so the view model can
      // drive the view without holding its methods directly.
      _faceViewerPanel.PanelSizeChanged += _faceViewerPanelVm.OnPanelSizeChanged;

      _faceViewerPanelVm.ShowError += _faceViewerPanel.ShowError;
      _faceViewerPanelVm.ArchiveOpening += _faceViewerPanel.OpenArchiveWithDossierInFullscreen;
      _faceViewerPanelVm.ScrollToBeginningClicked += _faceViewerPanel.ScrollToBeginning;
      _faceViewerPanelVm.SettingsEditorShowing += RaiseSettingsEditorShowing;
      _faceViewerPanelVm.SelectedElementChanged += _faceViewerPanel.ReSelectSelectedItem;

      // Both panels go onto the shared canvas. Dispose removes both panels from the canvas.
      drawingCanvas.SizeChanged += ControlsContainer_SizeChanged;
      drawingCanvas.Children.Add(_faceViewerPanel);
      drawingCanvas.Children.Add(_notificationPanel);

      drawingPanel.SelectionChanged += DrawPanelOnSelectionChanged;

      _faceViewerPanel.HorizontalAlignment = HorizontalAlignment.Center;
      _faceViewerPanel.VerticalAlignment = VerticalAlignment.Bottom;
      // The view model receives the settings before the view applies them.
      _faceViewerPanelVm.ApplyVisualizerParams(_visualizerParams);
      _faceViewerPanel.ApplyVisualizerParams();

      _warnings = new HashSet<Type>();

      if (_faceContext.AnalystId == new Guid("74C3C7B3-21CC-440D-9AE4-8A041EADC240"))
      {
        IsAgeAvailable = false;
        IsGenderAvailable = false;
        IsEmotionAvailable = false;
      }
    }

    public event Action SettingsEditorShowing;

    public void Dispose()
    {
      _drawingCanvas.Children.Remove(_faceViewerPanel);
      _drawingCanvas.Children.Remove(_notificationPanel);
      _drawingCanvas.SizeChanged -= ControlsContainer_SizeChanged;
      _drawingPanel.SelectionChanged -= DrawPanelOnSelectionChanged;
      _faceViewerPanel.Dispose();
      _faceViewerPanelVm.Dispose();
      _notificationPanelVm.Dispose();
    }

    public async Task DrawFaceEvent(FaceDetectedNotifyEvent faceEvent, bool isAlarm)
    {
      try
      {
        // If the cache has no entry for this FaceId, TryGetValue leaves record null and the item
        // is built without a database record.
        var cache = await _faceContext.DatabaseCache.GetRecordsAsync();
        FaceRecord record;
        cache.TryGetValue(faceEvent.FaceId, out record);
        var oneItemHeight = _faceViewerPanelVm.OneItemHeight;
        var itemVm = new FaceViewerPanelItemVm(faceEvent, "", record, _channelId, _faceContext, isAlarm, oneItemHeight)
                     {
                       FacePanelAdditionalInfoTypes = _visualizerParams.FacePanelAdditionalInfoType
                     };
        // IsNewFace is set only after the item has been added to the list.
        _faceViewerPanelVm.AddFaceRecord(itemVm, true, true);
        itemVm.IsNewFace = true;
      }
      catch (FaceCommandLicenseException ex)
      {
        _notificationPanelVm.ErrorMsg = Strings.FaceRecognitionPlugin.Visualiser.LicenseErrorHeader;
        _notificationPanelVm.HelpMsg = Strings.FaceRecognitionPlugin.Visualiser.LicenseError;
        _faceViewerPanelVm.LicenseErrorDetected = true;
        LogManager.LogException(ex, "DrawRecognizedPlate");
      }
      catch (Exception ex)
      {
        LogManager.LogException(ex, "DrawRecognizedPlate");
      }
    }

    /// <summary>
    /// Replaces the settings reference, pushes it to the view model, and re-lays out the panel with
    /// the last known size and selection state.
    /// </summary>
    public void ApplyFaceVisualizerParams(FaceVisualizerParams faceVisualizerParams)
    {
      _visualizerParams = faceVisualizerParams;
      _faceViewerPanelVm.ApplyVisualizerParams(_visualizerParams);
      _faceViewerPanel.SetControlSizes(_panelHeight, _panelWidth, _isSelected);
    }

    public FaceVisualizerParams GetFaceVisualizerParams()
    {
      return _visualizerParams;
    }

    public void ShowServerStatus(ServerStatusEvent statusEvent)
    {
      // Each check below is an independent if, not else-if, so every branch whose type matches the
      // event runs. The warning text at the end is rebuilt for every event.
      if (statusEvent is NnEngineNotInitializedEvent || statusEvent is NnEngineInitializeFailedEvent)
      {
        _faceViewerPanelVm.LicenseErrorDetected = true;
        _notificationPanelVm.ErrorMsg = Strings.FaceRecognitionPlugin.Visualiser.NNEngineErrorHeader;
        _notificationPanelVm.HelpMsg = Strings.FaceRecognitionPlugin.Visualiser.NNEngineError;
        _notificationPanelVm.ModuleInitializing = false;
        _notificationPanelVm.CacheLoading = false;
        _faceContext.DatabaseCache.IsCacheLoading = false;
        // After an engine failure, the loading indicators and the cache's loading flags are all
        // cleared, so nothing keeps showing progress.
        _faceContext.DatabaseCache.CacheLoadingCompleted = false;
      }

      if (statusEvent is NnEngineInitializingEvent)
        _notificationPanelVm.ModuleInitializing = true;

      if (statusEvent is NnEngineInitializedEvent)
        _notificationPanelVm.ModuleInitializing = false;

      var cacheLoadingEvent = statusEvent as CacheLoadingEvent;
      if (cacheLoadingEvent != null)
      {
        _notificationPanelVm.CacheLoading = true;
        _faceContext.DatabaseCache.IsCacheLoading = true;
        _faceContext.DatabaseCache.CacheLoadingCompleted = false;
        // A negative progress value is shown as 100. For example, -1 becomes 100, while 42 stays
        // 42.
        _notificationPanelVm.CacheLoadingProgress = cacheLoadingEvent.Progress < 0 ? 100 : cacheLoadingEvent.Progress;
      }

      if (statusEvent is CacheLoadedEvent)
      {
        _notificationPanelVm.CacheLoading = false;
        _faceContext.DatabaseCache.IsCacheLoading = false;
        _faceContext.DatabaseCache.CacheLoadingCompleted = true;
      }

      if (statusEvent is StorageReplicatingEvent)
      {
        _notificationPanelVm.StorageReplicating = true;
        // Replication marks the cache as loading and not completed, but StorageReplicatedEvent
        // below resets only the panel flag.
        _faceContext.DatabaseCache.IsCacheLoading = true;
        _faceContext.DatabaseCache.CacheLoadingCompleted = false;
      }

      if (statusEvent is StorageReplicatedEvent)
        _notificationPanelVm.StorageReplicating = false;

      if (statusEvent is UpdatingInvalidIndicesEvent)
      {
        var e = (UpdatingInvalidIndicesEvent) statusEvent;
        _faceViewerPanelVm.DatabaseUpdateInProgress = true;
        _notificationPanelVm.CompleteDatabaseUpdating = true;
        _notificationPanelVm.CompleteDatabaseUpdateFinished = false;
        // The sum is cast to double before dividing, so the ratio is not truncated. For example,
        // 40 succeeded and 10 failed out of 200 gives 50 / 200 * 100 = 25.
        var progress = (double) (e.Success + e.Failed) / e.Total * 100;
        _notificationPanelVm.CompleteDatabaseUpdateProgress = progress;
        _notificationPanelVm.CompleteUpdatedCount = e.Success + e.Failed;
        _notificationPanelVm.CompleteUpdateTotalCount = e.Total;
        _notificationPanelVm.CompleteUpdateFailedCount = e.Failed;
      }

      if (statusEvent is InvalidIndicesInDatabaseFixedEvent)
      {
        var e = (InvalidIndicesInDatabaseFixedEvent) statusEvent;
        _faceViewerPanelVm.DatabaseUpdateInProgress = false;
        _notificationPanelVm.CompleteDatabaseUpdating = false;
        // The finished state stays shown only when some items failed. The caller waits here for
        // the cache to be marked for update.
        _notificationPanelVm.CompleteDatabaseUpdateFinished = e.Failed > 0;
        _notificationPanelVm.CompleteUpdateFailedCount = e.Failed;
        _faceContext.DatabaseCache.MarkCacheForUpdate().GetAwaiter().GetResult();
      }

      // Each error event adds its type once, and its matching "fixed" event removes it.
      // GpuNotWorkingEvent has no removing event here, so its warning stays once set.
      if (statusEvent is StorageReplicationErrorEvent && !_warnings.Contains(typeof(StorageReplicationErrorEvent)))
        _warnings.Add(typeof(StorageReplicationErrorEvent));

      if (statusEvent is StorageReplicationErrorFixedEvent &&
          _warnings.Contains(typeof(StorageReplicationErrorEvent)))
        _warnings.Remove(typeof(StorageReplicationErrorEvent));

      if (statusEvent is FdbLoadErrorEvent && !_warnings.Contains(typeof(FdbLoadErrorEvent)))
        _warnings.Add(typeof(FdbLoadErrorEvent));

      if (statusEvent is FdbLoadErrorFixedEvent && _warnings.Contains(typeof(FdbLoadErrorEvent)))
        _warnings.Remove(typeof(FdbLoadErrorEvent));

      if (statusEvent is GpuNotWorkingEvent && !_warnings.Contains(typeof(GpuNotWorkingEvent)))
        _warnings.Add(typeof(GpuNotWorkingEvent));

      // The text is built in a fixed order (replication, database load, GPU), with one line per
      // active warning. An empty set gives an empty string.
      var warningText = string.Empty;
      if (_warnings.Contains(typeof(StorageReplicationErrorEvent)))
        warningText += Strings.FaceRecognitionPlugin.Visualiser.ReplicationError + "\n";

      if (_warnings.Contains(typeof(FdbLoadErrorEvent)))
        warningText += Strings.FaceRecognitionPlugin.Visualiser.LoadDbErrorHeader + "\n";

      if (_warnings.Contains(typeof(GpuNotWorkingEvent)))
        warningText += Strings.FaceRecognitionPlugin.Visualiser.GpuErrorHeader + "\n";

      _notificationPanelVm.WarningText = warningText;
    }

    /// <summary>
    /// Starts the cache refresh without waiting for it. Errors are logged inside
    /// UpdateClientCacheAsync rather than returned to the caller.
    /// </summary>
    public void UpdateClientCache()
    {
      UpdateClientCacheAsync();
    }

    private async void UpdateClientCacheAsync()
    {
      try
      {
        // The refresh is started as a long-running task. Unwrap makes the await wait for the inner
        // UpdateCacheAsync task, not just for the outer task that starts it.
        await Task.Factory
                  .StartNew(() => _faceContext.DatabaseCache.UpdateCacheAsync(), TaskCreationOptions.LongRunning)
                  .Unwrap();
      }
      catch (Exception ex)
      {
        LogManager.LogException(ex, "Error while initializing client cache");
      }
    }

    /// <summary>
    /// Defaults are stored back into pluginVisualizerParams.ParamsRef, so later calls return the
    /// same instance. A ParamsRef of any other type makes the cast throw InvalidCastException.
    /// </summary>
    private static FaceVisualizerParams LoadVisualizerParams(PluginVisualizerParams pluginVisualizerParams, Guid analystId)
    {
      if (pluginVisualizerParams.ParamsRef == null)
        pluginVisualizerParams.ParamsRef = FaceVisualizerParams.GetDefaultParams(analystId);

      return (FaceVisualizerParams) pluginVisualizerParams.ParamsRef;
    }

    private void DrawPanelOnSelectionChanged(bool isSelected)
    {
      _isSelected = isSelected;
      _faceViewerPanel.SetControlSizes(_panelHeight, _panelWidth, isSelected);
    }

    private void ControlsContainer_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      var senderPanel = (Panel) sender;
      if (senderPanel == null)
        return;

      _panelHeight = senderPanel.ActualHeight;
      _panelWidth = senderPanel.ActualWidth;

      // The face panel's own SizeChanged handler is attached here and detaches itself only once
      // the notification panel has been sized.
      _faceViewerPanel.SizeChanged += OnFaceViewerPanelSizeChanged;
      _faceViewerPanel.SetControlSizes(_panelHeight, _panelWidth, _isSelected);
    }

    /// <summary>
    /// Sizes the notification panel to fill the width left beside the face panel. For example, a
    /// 1000-wide canvas and a 600-wide face panel leave 1000 - 600 - 30 = 370.
    /// </summary>
    private void OnFaceViewerPanelSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
    {
      // Below 370 the notification panel is hidden. The method returns before detaching, so the
      // handler stays attached for later resizes.
      if (_panelWidth < 370)
      {
        _notificationPanel.Visibility = Visibility.Collapsed;
        return;
      }

      _notificationPanel.Visibility = Visibility.Visible;
      _notificationPanel.Height = _panelHeight;
      _notificationPanel.Width = _panelWidth - _faceViewerPanel.ActualWidth - 30;
      _faceViewerPanel.SizeChanged -= OnFaceViewerPanelSizeChanged;
    }

    private void RaiseSettingsEditorShowing()
    {
      // The delegate is copied to a local first, so a handler removed between the null check and
      // the call cannot cause a null invocation.
      var handler = SettingsEditorShowing;
      handler?.Invoke();
    }
  }
}
