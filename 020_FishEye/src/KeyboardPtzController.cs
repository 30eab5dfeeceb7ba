/*
 * Turns keyboard events into pan, tilt and zoom requests for whoever subscribes to its events.
 * Each event triggers a re-read of the live state of every relevant key rather than tracking
 * presses, so key-up events recompute the direction too and release of all keys produces a stop.
 * Arrow keys and WASD act as the same directions.
 */
using System;
using System.Windows.Input;

internal class KeyboardPtzController : IControlInput
{
	private bool _isEnabled;

	/// <summary>
	/// Pan comes first, tilt second; each is -60, 0 or 60.
	/// </summary>
	public event Action<int, int> PanTiltRequested;

	public event Action<int> ZoomRequested;

	public event Action StopRequested;

	public event Action ZoomStopped;

	public bool IsEnabled
	{
		get
		{
			return this._isEnabled;
		}
		set
		{
			this._isEnabled = value;
		}
	}

	/// <summary>
	/// The cast assumes the listener passes WPF KeyEventArgs; when disabled, key events are ignored
	/// entirely, including key-up.
	/// </summary>
	public void OnKey(object sender, EventArgs e)
	{
		if (!IsEnabled)
		{
			return;
		}
		Key key = ((KeyEventArgs)e).Key;
		HandleKey(key);
	}

	private void HandleKey(Key key)
	{
		switch (key)
		{
		case Key.Up:
		case Key.Down:
		case Key.Left:
		case Key.Right:
		case Key.W:
		case Key.A:
		case Key.S:
		case Key.D:
			UpdatePanTilt();
			return;
		}
		// Only the numpad keys trigger a zoom update, though UpdateZoom also counts the main-row
		// plus and minus as held.
		if (key == Key.Add || key == Key.Subtract)
		{
			UpdateZoom();
		}
	}

	private void UpdateZoom()
	{
		bool zoomOutPressed = (Keyboard.GetKeyStates(Key.OemMinus) & KeyStates.Down) != 0 || (Keyboard.GetKeyStates(Key.Subtract) & KeyStates.Down) != 0;
		bool zoomInPressed = (Keyboard.GetKeyStates(Key.OemPlus) & KeyStates.Down) != 0 || (Keyboard.GetKeyStates(Key.Add) & KeyStates.Down) != 0;
		// If both directions are held, neither a zoom request nor a stop is raised, so the
		// previous zoom state stays.
		if (zoomOutPressed && !zoomInPressed)
		{
			System.Action<int> zoomRequested = this.ZoomRequested;
			if (zoomRequested != null)
			{
				zoomRequested(-50);
			}
		}
		else if (zoomInPressed && !zoomOutPressed)
		{
			System.Action<int> zoomRequested = this.ZoomRequested;
			if (zoomRequested != null)
			{
				zoomRequested(50);
			}
		}
		if (!zoomInPressed && !zoomOutPressed)
		{
			System.Action zoomStopped = this.ZoomStopped;
			if (zoomStopped != null)
			{
				zoomStopped();
			}
		}
	}

	private void UpdatePanTilt()
	{
		bool upPressed = (Keyboard.GetKeyStates(Key.Up) & KeyStates.Down) != 0 || (Keyboard.GetKeyStates(Key.W) & KeyStates.Down) != 0;
		bool downPressed = (Keyboard.GetKeyStates(Key.Down) & KeyStates.Down) != 0 || (Keyboard.GetKeyStates(Key.S) & KeyStates.Down) != 0;
		bool leftPressed = (Keyboard.GetKeyStates(Key.Left) & KeyStates.Down) != 0 || (Keyboard.GetKeyStates(Key.A) & KeyStates.Down) != 0;
		bool rightPressed = (Keyboard.GetKeyStates(Key.Right) & KeyStates.Down) != 0 || (Keyboard.GetKeyStates(Key.D) & KeyStates.Down) != 0;
		int pan = 0;
		int tilt = 0;
		// Opposite keys cancel each other. For example, Up with Left gives pan -60 and tilt 60,
		// while Up with Down and nothing else gives 0 and 0 and raises StopRequested.
		if (upPressed && !downPressed)
		{
			tilt = 60;
		}
		else if (downPressed && !upPressed)
		{
			tilt = -60;
		}
		if (leftPressed && !rightPressed)
		{
			pan = -60;
		}
		else if (rightPressed && !leftPressed)
		{
			pan = 60;
		}
		if (pan == 0 && tilt == 0)
		{
			System.Action stopRequested = this.StopRequested;
			if (stopRequested != null)
			{
				stopRequested();
			}
		}
		else
		{
			System.Action<int, int> panTiltRequested = this.PanTiltRequested;
			if (panTiltRequested != null)
			{
				panTiltRequested(pan, tilt);
			}
		}
	}
}
