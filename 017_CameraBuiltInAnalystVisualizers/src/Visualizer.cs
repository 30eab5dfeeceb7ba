/*
 * Per-channel thermal alarm visualizer that owns the DrawingVisual and hands events to an archive
 * or realtime drawer chosen at initialization. It keeps a stored flag, toggled from a checkable
 * menu item, that gates realtime drawing.
 */
using System;
using GUISDK.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Basic.Device.Analysts.ThermalAlarm;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using CameraBuiltInAnalystVisualizers.ThermalAlarmVisualizer.Visualizer;

public class Visualizer : PluginVisualiser
{
    private readonly DrawingVisual _visual = new DrawingVisual();
    private AlarmVisualizerBase _drawer;
    private ThermalAlarmVisualizerParams _visualizerParams;

    private MenuAction _showAlarmZoneAction;

    public Visualizer(Guid pluginId)
        : base(pluginId)
    {
    }

    public override DrawingVisual RenderVisual
    {
        get { return _visual; }
    }

    public override void Initialize(Guid channelId, IPluginClientToolSet pluginClientToolSet, IPluginVisualizerSet visualizerSet)
    {
        base.Initialize(channelId, pluginClientToolSet, visualizerSet);
        // Disposing an earlier drawer first drops its event handlers when Initialize runs again.
        _drawer?.Dispose();
        _drawer = ArchiveMode 
            ? (AlarmVisualizerBase) new ArchiveAlarmVisualizer(DrawPanel, ControlsContrainer, _visual) 
            : new RealtimeModeDrawer(DrawPanel, ControlsContrainer, _visual);

        // создаем параметры если их нет. Например, плагин только что добавлен в систему.
        if (visualizerSet.VisualizeParams.ParamsRef == null)
        {
            visualizerSet.VisualizeParams.ParamsRef = new ThermalAlarmVisualizerParams();
        }

        // ParamsRef is never null here: a missing one was just replaced with defaults, so the
        // drawing flag then starts false.
        _visualizerParams = (ThermalAlarmVisualizerParams) visualizerSet.VisualizeParams.ParamsRef;

        // The check mark starts from the stored flag, and clicks copy it back.
        _showAlarmZoneAction = new MenuAction(3, int.MaxValue - 1, null)
        {
            IsPlugin = true,
            IsCheckable = true,
            IsChecked = _visualizerParams.IsAlarmZoneDrawingEnabled,
            Header = Localizer.Tr("Plugins.Cameras.Analysts.Visualizers.ShowAlarmZone"),
            Command = new RelayCommand(OnShowAlarmZoneActionClick),
        };

        RegisterPluginMenuAction(_showAlarmZoneAction);
    }

    public override void Release()
    {
        _drawer?.Dispose();
        base.Release();
    }

    public override void Clear()
    {
    }

    public override void ProcessEvent(Guid channelId, RawEvent rawEvent, bool isAlarm)
    {
        try
        {
            // The menu flag only gates live mode; archive playback draws zones regardless of it.
            if (!ArchiveMode && !_visualizerParams.IsAlarmZoneDrawingEnabled)
                return;

            if (!(rawEvent is CameraBuiltInThermalAlarmEvent thermalAlarmEvent))
            {
                return;
            }

            // Drawer exceptions are logged below rather than passed to the host.
            _drawer.UpdateAlarm(thermalAlarmEvent);
        }
        catch (Exception ex)
        {
            PluginLogger.LogException2(ex, "Error while visualizing thermal alarm event");
        }
    }

    void UpdateThermalAlarmVisualizerParams()
    {
        // Copies the menu item's check state into the params object held by ParamsRef, so the
        // choice is kept in the visualizer's parameters.
        _visualizerParams.IsAlarmZoneDrawingEnabled = ((MenuItem) _showAlarmZoneAction).IsChecked;
    }

    private void OnShowAlarmZoneActionClick(object obj)
    {
        UpdateThermalAlarmVisualizerParams();
    }
}
