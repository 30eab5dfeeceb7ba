/*
 * Turns pan, tilt and zoom input into updated fish-eye view settings and publishes them through
 * SettingsChanged. Joystick-style inputs only record a pending offset or zoom in a
 * DewarpParamsController and restart a 40 ms timer. Each tick applies the pending state to the
 * shared settings object and raises the event, until 30 seconds pass without input and everything
 * is reset. Pan and zoom requests from FishEyePanController skip the timers and are applied at
 * once. Listeners receive a clone, not the live settings, and Dispose detaches from every event
 * source.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Gardalor;
using FishEye;




internal class FishEyeController : IDisposable
{
	/// <summary>
	/// Both timers tick at this interval, and input older than the timeout ends the periodic
	/// updates.
	/// </summary>
	private static readonly TimeSpan
		UpdateInterval = TimeSpan.FromMilliseconds ( 40 ), // 25 fps
		InputTimeout = TimeSpan.FromSeconds ( 30 );

	private readonly IReadOnlyList<IControlInput> _controlInputs;
	private readonly FishEyePanController _panController;
	private readonly DispatcherTimer _panTiltTimer;
	private readonly FishEyeVisualisatorSettings _settings;
	private readonly DewarpParamsController _viewState;
	private readonly DispatcherTimer _zoomTimer;

	/// <summary>
	/// This starts as DateTime.MinValue, so a tick before any input already exceeds InputTimeout
	/// and goes straight to RefreshAll, which stops both timers.
	/// </summary>
	private DateTime _lastInputTime;


	public FishEyeController ( 
		FishEyeVisualisatorSettings settings, 
		IReadOnlyList<IControlInput> viewModels, 
		FishEyePanController playerViewModel )
	{
		_viewState = new DewarpParamsController ();

		_panController = playerViewModel;
		_panController.ZoomRequested += OnZoomRequested;
		_panController.PanRequested += OnPanRequested;

		_controlInputs = viewModels;
		foreach (var viewModel in _controlInputs)
		{
			viewModel.PanTiltRequested += OnPanTiltChanged;
			viewModel.StopRequested += ResetPanTiltState;
			viewModel.ZoomRequested += OnZoomChanged;
			viewModel.ZoomStopped += ResetZoomState;
		}

		_settings = settings;

		// This DispatcherTimer overload starts the timer at once, on the dispatcher of the thread
		// that builds the controller.
		_panTiltTimer	= new DispatcherTimer ( UpdateInterval, SDKCommon.DefaultPluginDispatcherPriority, OnPanTiltTimerTick, Dispatcher.CurrentDispatcher );
		_zoomTimer = new DispatcherTimer ( UpdateInterval, SDKCommon.DefaultPluginDispatcherPriority, OnZoomTimerTick, Dispatcher.CurrentDispatcher );
	}

	public event SettingsChangedHandler SettingsChanged;
	public delegate void SettingsChangedHandler(FishEyeVisualisatorSettings settings);

	public void OnPanTiltChanged(int deltaX, int deltaY)
	{
		// Stopping before starting restarts the interval, so the next tick comes a full 40 ms
		// after the latest input.
		_panTiltTimer.Stop ();
		_viewState.SetOffset(deltaX, deltaY);
		_panTiltTimer.Start ();

		_lastInputTime = DateTime.Now;
	}

	public void OnZoomChanged(int value)
	{
		_zoomTimer.Stop ();
		_viewState.SetZoom(value);
		_zoomTimer.Start ();
		
		_lastInputTime = DateTime.Now;
	}

	public void RefreshAll()
	{
		ResetZoomState ();
		ResetPanTiltState ();
	}

	public void ResetZoomState()
	{
		_viewState.ResetZoom();
		_zoomTimer.Stop ();
	}

	public void ResetPanTiltState()
	{
		_viewState.ResetOffset();
		_panTiltTimer.Stop ();
	}

	/// <summary>
	/// The mode itself is ignored, and any mode change drops pending pan, tilt and zoom.
	/// </summary>
	public void OnVisModeChanged(FishEyeVisMode mode)
	{
		RefreshAll();
	}

	/// <summary>
	/// Unsubscribes from every source and stops the timers.
	/// </summary>
	public void Dispose()
	{
		foreach (var viewModel in _controlInputs)
		{
			viewModel.PanTiltRequested -= OnPanTiltChanged;
			viewModel.StopRequested -= ResetPanTiltState;
			viewModel.ZoomRequested -= OnZoomChanged;
			viewModel.ZoomStopped -= ResetZoomState;
		}

		_panController.PanRequested -= OnPanRequested;
		_panController.ZoomRequested -= OnZoomRequested;

		_panTiltTimer.Stop ();
		_zoomTimer.Stop ();
	}



	private void OnPanRequested(PolarCoordinate newVal, PolarCoordinate oldVal)
	{
		float deltaTheta	= newVal.Radius - oldVal.Radius;
		float deltaPhi		= newVal.Angle - oldVal.Angle;

		if (double.IsNaN ( deltaTheta ) || double.IsNaN ( deltaPhi ))
			return;

		// A delta over 30 in either component counts as a jump and is dropped rather than shifting
		// the view; for example, an angle going from 350 to 10 gives -340.
		if (Math.Abs ( deltaPhi ) > 30 || Math.Abs ( deltaTheta ) > 30)
			return;

		_viewState.ShiftView(_settings, deltaTheta, deltaPhi);
		RaiseSettingsChanged ();
	}

	private void OnZoomRequested(double value)
	{
		// The value is truncated to int and applied once, and the zoom is reset afterwards so
		// later timer ticks don't apply the same step again.
		_viewState.SetZoom((int)value);
		_viewState.Apply(_settings);

		RaiseSettingsChanged();
		_viewState.ResetZoom();
	}


	private void ApplyPendingChanges ()
	{
		// Both timer ticks land here, so while both timers run the pending state is applied twice
		// per interval.
		if (DateTime.Now.Subtract ( _lastInputTime ) > InputTimeout)
			RefreshAll ();
		else
		{
			_viewState.Apply(_settings);
			RaiseSettingsChanged ();
		}
	}


	private void RaiseSettingsChanged()
	{
		// Copying the delegate guards against the last subscriber leaving between the check and
		// the call.
		var handler = SettingsChanged;
		if (handler != null)
		{
		    // The clone is made only when someone listens, and it keeps listeners from holding or
		    // changing the controller's own settings object.
		    var settings = (FishEyeVisualisatorSettings)_settings.Clone();
            handler ( settings );
		}
	}

	private void OnPanTiltTimerTick ( object sender, EventArgs e ) { ApplyPendingChanges (); }
	private void OnZoomTimerTick ( object sender, EventArgs e ) { ApplyPendingChanges (); }
}
