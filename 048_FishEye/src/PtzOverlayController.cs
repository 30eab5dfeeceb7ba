/*
 * Places two on-screen joysticks on a caller's canvas and turns their stick moves and zoom input
 * into four events: pan/tilt, zoom step, center and zoom release. Init must run before any
 * visibility call, because it creates the joysticks those methods read. Visibility comes from the
 * stored view mode and window-active flag and is recalculated when either changes and on every
 * canvas resize. The pan-only joystick serves the panorama and quad views, and the joystick with a
 * zoom panel serves the virtual PTZ view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor;
using Gardalor.GUI;
using FishEye;

using JoystickPosition = Gardalor.GUI.JoystickPosition;

internal class PtzOverlayController : PtzControlBase
{
	private readonly Canvas _hostCanvas;
	private PTZJoystick _virtPtzJoystick;
	private PTZJoystick _doublePanoramaJoystick;
	/// <summary>
	/// This is the last position reported by either joystick. It is used so center fires once when
	/// a stick comes back to rest, not on every rest report.
	/// </summary>
	private int _currentPan;
	private int _currentTilt;
	private FishEyeVisMode _curVisMode;
	/// <summary>
	/// This starts false, so both joysticks stay hidden until SetWindowActive(true) is called.
	/// </summary>
	private bool _windowActive;

	public event Action<int, int> panTiltHandler;

	public event Action<int> zoomStepHandler;

	public event Action centerHandler;

	public event Action zoomReleaseHandler;

	public PtzOverlayController(Canvas hostCanvas)
	{
		_hostCanvas = hostCanvas;
	}

	public void Init()
	{
		// Both joysticks are anchored to the same bottom-right spot. The virtual PTZ joystick is
		// added last, so it is drawn above the panorama joystick.
		_hostCanvas.Children.Clear();
		CreateDoublePanoramaJoystick();
		CreateVirtPtzJoystick();
		_hostCanvas.Children.Add(_doublePanoramaJoystick);
		_hostCanvas.Children.Add(_virtPtzJoystick);
		_hostCanvas.SizeChanged += OnHostCanvasSizeChanged;
	}

	public void ChangeJoysticksVisibility(FishEyeVisMode visMode, bool windowActive)
	{
		if (!windowActive)
		{
			_virtPtzJoystick.Visibility = Visibility.Hidden;
			_doublePanoramaJoystick.Visibility = Visibility.Hidden;
		}
		else if (_hostCanvas.ActualHeight < _doublePanoramaJoystick.ActualHeight + 10.0 || _hostCanvas.ActualHeight < _virtPtzJoystick.ActualHeight + 10.0)
		{
			_doublePanoramaJoystick.Visibility = Visibility.Hidden;
			_virtPtzJoystick.Visibility = Visibility.Hidden;
		}
		else
		{
			switch (visMode)
			{
				case FishEyeVisMode.Original:
					_doublePanoramaJoystick.Visibility = Visibility.Hidden;
					_virtPtzJoystick.Visibility = Visibility.Hidden;
					// Other canvas children show only in Original mode and are collapsed in the
					// joystick modes. Any mode not listed leaves every visibility as it was.
					SetVisibilityOtherElements(Visibility.Visible);
					break;
				case FishEyeVisMode.VirtualPtz:
					_doublePanoramaJoystick.Visibility = Visibility.Hidden;
					_virtPtzJoystick.Visibility = Visibility.Visible;
					SetVisibilityOtherElements(Visibility.Collapsed);
					break;
				case FishEyeVisMode.DoublePanorama:
					_doublePanoramaJoystick.Visibility = Visibility.Visible;
					_virtPtzJoystick.Visibility = Visibility.Hidden;
					SetVisibilityOtherElements(Visibility.Collapsed);
					break;
				case FishEyeVisMode.QuadView:
					_doublePanoramaJoystick.Visibility = Visibility.Visible;
					_virtPtzJoystick.Visibility = Visibility.Hidden;
					SetVisibilityOtherElements(Visibility.Collapsed);
					break;
			}
		}
	}

	/// <summary>
	/// Passing true hides the zoom panel and restricts the stick to pan. The double-click is marked
	/// handled so it stops routing at the joystick.
	/// </summary>
	private PTZJoystick CreatePtzJoystick(bool isOnlyPan)
	{
		var ptzJoystick = new PTZJoystick
		{
			IsJoystickVisible = true,
			IsZoomPanelVisible = !isOnlyPan,
			Visibility = Visibility.Hidden,
			Margin = new Thickness(10.0, 0.0, 10.0, 46.0),
			MaxHeight = 280.0,
			MinHeight = 168.0,
			IsOnlyPan = isOnlyPan
		};
		Canvas.SetRight(ptzJoystick, 0.0);
		Canvas.SetBottom(ptzJoystick, 0.0);
		ptzJoystick.JoystickMove += OnPtzJoystickJoystickMove;
		ptzJoystick.PreviewMouseDoubleClick += delegate (object _, MouseButtonEventArgs e)
		{
			e.Handled = true;
		};
		return ptzJoystick;
	}

	private void CreateVirtPtzJoystick()
	{
		// Only this joystick gets zoom button and slider wiring.
		_virtPtzJoystick = CreatePtzJoystick(false);
		_virtPtzJoystick.ZoomInButtonDown += OnJoystickZoomInMouseDown;
		_virtPtzJoystick.ZoomInButtonUp += OnJoystickZoomInMouseUp;
		_virtPtzJoystick.ZoomOutButtonDown += OnJoystickZoomOutMouseDown;
		_virtPtzJoystick.ZoomOutButtonUp += OnJoystickZoomOutMouseUp;
		_virtPtzJoystick.ZoomSliderValueChanged += OnZoomSliderValueChanged;
	}

	private void CreateDoublePanoramaJoystick()
	{
		_doublePanoramaJoystick = CreatePtzJoystick(true);
	}

	/// <summary>
	/// For example, a move to (30, -20) raises panTilt(30, -20). A return to (0, 0) raises center
	/// once, and later (0, 0) reports raise nothing because the stored position is already zero.
	/// </summary>
	private void OnPtzJoystickJoystickMove(object sender, EventArg<JoystickPosition> position)
	{
		var num = position.Value.X;
		var num2 = position.Value.Y;
		if (num == 0 && num2 == 0)
		{
			if (_currentPan != 0 || _currentTilt != 0)
			{
				var center = centerHandler;
				if (center != null)
				{
					center();
				}
				_currentPan = num;
				_currentTilt = num2;
				return;
			}
		}
		else
		{
			var panTilt = panTiltHandler;
			if (panTilt != null)
			{
				panTilt(num, num2);
			}
		}
		_currentPan = num;
		_currentTilt = num2;
	}

	/// <summary>
	/// A nonzero value is passed straight through as a zoom step, and zero means release. The zoom
	/// buttons reuse this with +50, -50 and 0.
	/// </summary>
	private void OnZoomSliderValueChanged(object sender, EventArg<int> value)
	{
		var value2 = value.Value;
		if (value2 != 0)
		{
			var zoomStep = zoomStepHandler;
			if (zoomStep != null)
			{
				zoomStep(value2);
			}
		}
		else
		{
			var zoomRelease = zoomReleaseHandler;
			if (zoomRelease != null)
			{
				zoomRelease();
			}
		}
	}

	/// <summary>
	/// Stores the mode so later activation changes and resizes reapply it.
	/// </summary>
	public void SetJoysticksVisibility(FishEyeVisMode visMode)
	{
		_curVisMode = visMode;
		ChangeJoysticksVisibility(_curVisMode, _windowActive);
	}

	public void SetWindowActive(bool value)
	{
		_windowActive = value;
		ChangeJoysticksVisibility(_curVisMode, _windowActive);
	}

	private void SetVisibilityOtherElements(Visibility value)
	{
		// Skips both joysticks and changes only the other UI elements on the canvas.
		foreach (var obj in _hostCanvas.Children)
		{
			if (!(obj is PTZJoystick) && obj is UIElement uiElement)
			{
				uiElement.Visibility = value;
			}
		}
	}

	private void OnHostCanvasSizeChanged(object sender, SizeChangedEventArgs e)
	{
		ChangeJoysticksVisibility(_curVisMode, _windowActive);
	}

	private void OnJoystickZoomInMouseDown(object sender, EventArgs e)
	{
		OnZoomSliderValueChanged(sender, new EventArg<int>(50));
	}

	private void OnJoystickZoomInMouseUp(object sender, EventArgs e)
	{
		OnZoomSliderValueChanged(sender, new EventArg<int>(0));
	}

	private void OnJoystickZoomOutMouseDown(object sender, EventArgs e)
	{
		OnZoomSliderValueChanged(sender, new EventArg<int>(-50));
	}

	private void OnJoystickZoomOutMouseUp(object sender, EventArgs e)
	{
		OnZoomSliderValueChanged(sender, new EventArg<int>(0));
	}
}
