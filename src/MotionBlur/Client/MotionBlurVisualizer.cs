/*
 * Connects the blur transformer to the live view. Initialize creates a MaskRequester, loads or
 * creates the persisted visualizer parameters, builds the transformer from them, adds a menu
 * toggle and starts a retry timer. The timer and the frame path both fill the transformer's mask,
 * and whichever succeeds first supplies it. The menu writes ShowBlur to both the persisted
 * parameters and the transformer. Release must follow Initialize because it stops the timer that
 * Initialize creates.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Localization;
using GUISDK.Controls;
using Strings = Localization.Strings;
using MotionBlur.Client;
using MotionBlur.Common;
using Timer = System.Timers.Timer;

internal sealed class MotionBlurVisualizer : PluginVisualiser
{
    private BlurTransformer _transformer;
    private MenuAction _action;
    private VisualizerParams _params;
    private MaskRequester _clientManager;
    private Timer _tryToConnectTimer;
    private readonly DrawingVisual _drawing;

    public override IVideoTransformer VideoTransformer
    {
        get { return _transformer; }
    }

    public override DrawingVisual RenderVisual
    {
        get { return _drawing; }
    }

    public MotionBlurVisualizer(Guid visualizerId) 
        : base(visualizerId)
    {
    }

    public override void Initialize(Guid visualizerId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
    {
        base.Initialize(visualizerId, toolSet, visualizerSet);

        // networking 
        _clientManager = new MaskRequester(visualizerId, toolSet);

        // visualizer params
        var visualizerParams = visualizerSet.VisualizeParams;
        // Parameters persist with the visualizer. When none exist, the defaults show blur at
        // Medium level.
        if (visualizerParams.ParamsRef == null)
        {
            visualizerParams.ParamsRef = VisualizerParams.Create();
        }
        _params = (VisualizerParams)visualizerParams.ParamsRef;

        // transformer
        _transformer = new BlurTransformer(_clientManager, toolSet.ImageResizer)
        {
            ShowBlur = _params.ShowBlur,
            BlurOptions = _params.BlurOptions
        };

        // context menu
        CreateMenuAction();

        // try to connect with analyst settings
        _tryToConnectTimer = new Timer(5000) { AutoReset = true };
        // The timer fires every 5 seconds and repeats. It keeps running after a mask arrives but
        // then does nothing on each tick.
        _tryToConnectTimer.Elapsed += OnTimerElapsed;
        _tryToConnectTimer.Start();
    }

    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        // nothing
    }

    public override void Clear()
    {
        // nothing
    }

    public override void Release()
    {
        _tryToConnectTimer.Stop();
        _tryToConnectTimer.Elapsed -= OnTimerElapsed;
        _tryToConnectTimer.Dispose();
        base.Release();
    }

    /// <summary>
    /// Runs on a thread-pool thread, alongside the frame path. Before any frame has been processed,
    /// FrameSize is still 0 by 0, and that is the size requested.
    /// </summary>
    private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (_transformer.MotionMask == null)
        {
            var analystSettings = _clientManager.GetMaskAndSettings(_transformer.FrameSize);
            if (analystSettings != null)
            {
                _transformer.BlurOptions = analystSettings.BlurOptions;
                _transformer.MotionMask = analystSettings.MotionMask;
            }
        }
    }

    private void CreateMenuAction()
    {
        // Users whose group lacks CanRemoveBlurring get no toggle, so ShowBlur stays at its stored
        // value.
        if (!UserSession.CurrentUser.Group.CanRemoveBlurring) return;

        _action = new MenuAction(3, 2147483646, null)
        {
            IsCheckable = true,
            IsPlugin = true,
            IsImage = false,
            Header = Strings.Plugins.MotionBlur.DisplayBlur,
            IsChecked = _params.ShowBlur,
            Command = new RelayCommand(OnDisplayBlur),
        };
        RegisterPluginMenuAction(_action);
    }

    private void OnDisplayBlur(object commandParameter)
    {
        // Stores the menu item's checked state in the persisted parameters, then applies the same
        // value to the transformer.
        _params.ShowBlur = ((MenuItem)_action).IsChecked;
        _transformer.ShowBlur = _params.ShowBlur;
    }
}

namespace MotionBlur.Client
{
    [Serializable]
    [GardalorSerializable]
    internal sealed class VisualizerParams
    {
        /// <summary>
        /// OptionalField lets data saved without these fields still deserialize. The missing fields
        /// are left at false and at the enum's default value.
        /// </summary>
        [OptionalField]
        private bool _showBlur;
        [OptionalField]
        private BlurOptions _blurOptions;

        public bool ShowBlur
        {
            get { return _showBlur; }
            set { _showBlur = value; }
        }

        public BlurOptions BlurOptions
        {
            get { return _blurOptions; }
            set { _blurOptions = value; }
        }

        public static VisualizerParams Create()
        {
            return new VisualizerParams { ShowBlur = true, BlurOptions = BlurOptions.Medium };
        }
    }
}
