/*
 * Hosts a fisheye view in the visualizer: it merges stored and per-channel settings, builds the
 * video transformer, pan controller, joystick overlay and input controller, and wires menu and
 * keyboard events to them. Initialize must run first, since every handler and Release relies on
 * the objects it creates. Menu mode and visibility changes update the shared settings object and
 * are then pushed to the transformer, joystick, controller and pan controller. The controller
 * reports settings changes straight to the transformer. Release removes each subscription made in
 * SubscribeEvents and disposes the components.
 */
using Basic.Utils.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using FishEye;

internal class FishEyeVisualizerPlugin : PluginVisualiser
{
	private readonly DrawingVisual _visualRoot = new DrawingVisual();

	private IPluginClientToolSet _toolSet;

	private IPluginVisualizerSet _visualizerSet;

	private PluginVisualizerParams _visualizerParams;

	private FishEyeVisualisatorSettings _settings;

	public const int ZoomStep = 50;

	public const int PanStep = 60;

	private FishEyeVideoTransformer _videoTransformer;

	private FishEyePanelAction _menuActionBinder;

	private JoystickControl _joystickControl;

	private JoystickViewModel _joystickViewModel;

	private FishEyeController _controller;

	private KeyboardPtzController _keyboardController;

	private FishEyePanController _panController;

	public override DrawingVisual RenderVisual
	{
		get
		{
			return _visualRoot;
		}
	}

	/// <summary>
	/// This transformer has no settings and is only what VideoTransformer returns before Initialize
	/// replaces it with a settings-based one.
	/// </summary>
	public FishEyeVisualizerPlugin()
		: base(Guid.Parse("A20F7DEA-F95E-4259-854D-85A2CC3D63D2"))
	{
		_videoTransformer = new FishEyeVideoTransformer();
	}

	public override void Initialize(Guid channelId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
	{
		// The visual is added to the drawing panel before base initialization runs.
		visualizerSet.DrawingPanel.AddVisual(_visualRoot);
		base.Initialize(channelId, toolSet, visualizerSet);
		_toolSet = toolSet;
		// Must be set before ResolveSettings, which writes freshly loaded settings back into
		// ParamsRef.
		_visualizerParams = visualizerSet.VisualizeParams;
		_settings = ResolveSettings(_visualizerParams.ParamsRef, channelId);
		_menuActionBinder = new FishEyePanelAction(_settings);
		_videoTransformer = new FishEyeVideoTransformer(_settings);
		_keyboardController = new KeyboardPtzController();
		// Needs the settings-based transformer from the line above, so these two must stay in this
		// order.
		_panController = new FishEyePanController(ControlsContrainer, _videoTransformer, DrawPanel);
		_joystickViewModel = new JoystickViewModel(ArchiveMode);
		_joystickControl = new JoystickControl
		{
			DataContext = _joystickViewModel
		};
		ControlsContrainer.Children.Add(_joystickControl);
		Canvas.SetRight(_joystickControl, 0.0);
		Canvas.SetBottom(_joystickControl, 0.0);
		ControlsContrainer.SizeChanged += ControlsContrainer_SizeChanged;
		System.Collections.Generic.List<IControlInput> lvm = new System.Collections.Generic.List<IControlInput>
		{
			_keyboardController,
			_joystickControl
		};
		_controller = new FishEyeController(_settings, lvm, _panController);
		RegisterPluginMenuAction(_menuActionBinder.MenuItem);
		// SubscribeEvents reads _visualizerSet and _controller, so both must be assigned before it
		// is called.
		_visualizerSet = visualizerSet;
		SubscribeEvents();
		// Applied directly rather than through OnModeChanged, which does nothing when the mode
		// already equals the stored one.
		_videoTransformer.SetMode(_settings.Mode);
		_joystickControl.ApplyMode(_settings.Mode);
		_controller.OnVisModeChanged(_settings.Mode);
		_joystickViewModel.IsJoysticsVisibile = _settings.IsJoysticsVisible;
		_keyboardController.IsEnabled = _settings.IsJoysticsVisible;
		_panController.ApplySettings(_settings);
		// Sets the joystick's starting visibility, because no SizeChanged event may fire for the
		// size the container already has.
		ControlsContrainer_SizeChanged(ControlsContrainer);
		ControlsContrainer.Background = new SolidColorBrush(Colors.Transparent);
	}

	public override IVideoTransformer VideoTransformer
	{
		get
		{
			return _videoTransformer;
		}
	}

	/// <summary>
	/// Null channel settings fall back to the defaults, and a ViewCenter of (0,0) counts as unset
	/// and takes the default center.
	/// </summary>
	private FishEyeVisualisatorSettings LoadChannelSettings(Guid channelId)
	{
		FishEyeSettings fishEyeSettings = (FishEyeSettings)_toolSet.ConfigReader.GetFullPluginSettingsForChannel(typeof(FishEyeAnalystClient).GUID, channelId).channelSpecificSettings;
		fishEyeSettings = fishEyeSettings ?? FishEyeSettings.DefaultSettings();
		if (fishEyeSettings.ViewCenter == new Point(0.0, 0.0))
		{
			fishEyeSettings.ViewCenter = FishEyeSettings.DefaultSettings().ViewCenter;
		}
		return new FishEyeVisualisatorSettings(fishEyeSettings);
	}

	/// <summary>
	/// With no stored reference, loaded channel settings become the stored reference. With one, its
	/// user choices such as mode are kept, but radius, center and camera position for all four view
	/// kinds are refreshed from the channel configuration.
	/// </summary>
	private FishEyeVisualisatorSettings ResolveSettings(object paramsRef, Guid channelId)
	{
		FishEyeVisualisatorSettings tmp = paramsRef as FishEyeVisualisatorSettings;
		FishEyeVisualisatorSettings result;
		if (tmp == null)
		{
			result = LoadChannelSettings(channelId);
			_visualizerParams.ParamsRef = result;
		}
		else
		{
			result = tmp;
			FishEyeVisualisatorSettings fishEyeVisualisatorSettings = LoadChannelSettings(channelId);
			result.PanoramaSettings.Radius = fishEyeVisualisatorSettings.PanoramaSettings.Radius;
			result.PtzSettings.Radius = fishEyeVisualisatorSettings.PtzSettings.Radius;
			result.QuadSettings.Radius = fishEyeVisualisatorSettings.QuadSettings.Radius;
			result.WallPtzSettings.Radius = fishEyeVisualisatorSettings.WallPtzSettings.Radius;
			result.PanoramaSettings.Center = fishEyeVisualisatorSettings.PanoramaSettings.Center;
			result.PtzSettings.Center = fishEyeVisualisatorSettings.PtzSettings.Center;
			result.QuadSettings.Center = fishEyeVisualisatorSettings.QuadSettings.Center;
			result.WallPtzSettings.Center = fishEyeVisualisatorSettings.WallPtzSettings.Center;
			result.PanoramaSettings.CameraPosition = fishEyeVisualisatorSettings.PanoramaSettings.CameraPosition;
			result.PtzSettings.CameraPosition = fishEyeVisualisatorSettings.PtzSettings.CameraPosition;
			result.QuadSettings.CameraPosition = fishEyeVisualisatorSettings.QuadSettings.CameraPosition;
			result.WallPtzSettings.CameraPosition = fishEyeVisualisatorSettings.WallPtzSettings.CameraPosition;
		}
		ValidateMode(result);
		return result;
	}

	/// <summary>
	/// Only the PTZ camera position decides: ceiling or floor cameras reject the two wall modes,
	/// and wall cameras accept only them. For example, a Wall camera with QuadView stored falls
	/// back to Original with joysticks hidden. An undefined position throws.
	/// </summary>
	private void ValidateMode(FishEyeVisualisatorSettings settings)
	{
		bool isWallMode = settings.Mode == FishEyeVisMode.WallPtz || settings.Mode == FishEyeVisMode.WallPanorama;
		bool modeNotAllowed;
		switch (settings.PtzSettings.CameraPosition)
		{
		default:
			throw new ArgumentOutOfRangeException("settings", settings.PtzSettings.CameraPosition, null);
		case FishEyeCameraPosition.Ceiling:
		case FishEyeCameraPosition.Floor:
			modeNotAllowed = isWallMode;
			break;
		case FishEyeCameraPosition.Wall:
			modeNotAllowed = !isWallMode;
			break;
		}
		if (modeNotAllowed)
		{
			settings.Mode = FishEyeVisMode.Original;
			settings.IsJoysticsVisible = false;
		}
	}

	private void SubscribeEvents()
	{
		IKeyboardListener keyboardListener = _visualizerSet.KeyboardListener;
		// The same handler serves KeyDown and KeyUp because it re-reads the full key state on each
		// event.
		keyboardListener.KeyDown = (EventHandler)System.Delegate.Combine(keyboardListener.KeyDown, new EventHandler(_keyboardController.OnKey));
		IKeyboardListener keyboardListener2 = _visualizerSet.KeyboardListener;
		keyboardListener2.KeyUp = (EventHandler)System.Delegate.Combine(keyboardListener2.KeyUp, new EventHandler(_keyboardController.OnKey));
		_menuActionBinder.ModeChanged += OnModeChanged;
		_menuActionBinder.VisibilityChanged += OnJoysticksVisibilityChanged;
		_controller.SettingsChanged += _videoTransformer.UpdateSettings;
	}

	/// <summary>
	/// Does nothing when the requested mode equals the current one.
	/// </summary>
	private void OnModeChanged(object sender, EventArg<FishEyeVisMode> e)
	{
		FishEyeVisMode value = e.Value;
		if (_settings.Mode != value)
		{
			_settings.Mode = value;
			_videoTransformer.SetMode(value);
			_joystickControl.ApplyMode(value);
			_controller.OnVisModeChanged(value);
			_panController.ApplySettings(_settings);
		}
	}

	private void OnJoysticksVisibilityChanged(object sender, EventArg<bool> e)
	{
		bool value = e.Value;
		_settings.IsJoysticsVisible = value;
		_joystickViewModel.IsJoysticsVisibile = value;
		_keyboardController.IsEnabled = value;
		_panController.ApplySettings(_settings);
	}

	public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
	{
	}

	public override void OnActivated()
	{
	}

	/// <summary>
	/// Each block is null-checked so Release does not throw when Initialize never ran or did not
	/// finish.
	/// </summary>
	public override void Release()
	{
		if (_visualizerSet != null)
		{
			IKeyboardListener keyboardListener = _visualizerSet.KeyboardListener;
			// Removal uses a new delegate for the same target and method, which matches the one
			// added in SubscribeEvents.
			keyboardListener.KeyDown = (EventHandler)System.Delegate.Remove(keyboardListener.KeyDown, new EventHandler(_keyboardController.OnKey));
			IKeyboardListener keyboardListener2 = _visualizerSet.KeyboardListener;
			keyboardListener2.KeyUp = (EventHandler)System.Delegate.Remove(keyboardListener2.KeyUp, new EventHandler(_keyboardController.OnKey));
			_visualizerSet = null;
		}
		if (_menuActionBinder != null)
		{
			_menuActionBinder.ModeChanged -= OnModeChanged;
			_menuActionBinder.VisibilityChanged -= OnJoysticksVisibilityChanged;
			_menuActionBinder.Dispose();
			_menuActionBinder = null;
		}
		if (_controller != null)
		{
			_controller.SettingsChanged -= _videoTransformer.UpdateSettings;
			_controller.Dispose();
			_controller = null;
		}
		_videoTransformer?.Dispose();
		ControlsContrainer.SizeChanged -= ControlsContrainer_SizeChanged;
		if (_joystickControl != null)
		{
			ControlsContrainer.Children.Remove(_joystickControl);
			_joystickControl.Dispose();
		}
		_panController?.Dispose();
		base.Release();
	}

	public FishEyeVisualizerPlugin(Guid id)
		: base(id)
	{
	}

	protected override void ApplyDefaults()
	{
		// Passes through OnModeChanged, so if the mode is already QuadView only the joystick
		// visibility step below takes effect.
		OnModeChanged(this, new EventArg<FishEyeVisMode>(FishEyeVisMode.QuadView));
		OnJoysticksVisibilityChanged(this, new EventArg<bool>(value: true));
	}

	private void ControlsContrainer_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
	{
		ControlsContrainer_SizeChanged(sender);
	}

	private void ControlsContrainer_SizeChanged(object sender)
	{
		Panel panel = (Panel)sender;
		if (panel != null)
		{
			// A height equal to the minimum already hides the joystick.
			if (panel.ActualHeight <= _joystickViewModel.MinimumReasonableHeight)
			{
				_joystickControl.Visibility = Visibility.Hidden;
			}
			else
			{
				_joystickControl.Visibility = Visibility.Visible;
			}
		}
	}
}
