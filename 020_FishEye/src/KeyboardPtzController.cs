using System;
using System.Windows.Input;

/// <summary>
/// Turns arrow/WASD and +/- key states into pan, tilt and zoom requests.
/// </summary>
internal class KeyboardPtzController : IControlInput
{
	private bool _isEnabled;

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
	/// Does nothing while disabled; the plugin ties this flag to joystick visibility.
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
		// Only numpad keys trigger an update, though main-row plus and minus are also read when
		// computing direction.
		if (key == Key.Add || key == Key.Subtract)
		{
			UpdateZoom();
		}
	}

	/// <summary>
	/// Both plus and minus held cancel out: no zoom request is sent, and no stop either.
	/// </summary>
	private void UpdateZoom()
	{
		bool flag = (Keyboard.GetKeyStates(Key.OemMinus) & KeyStates.Down) != 0 || (Keyboard.GetKeyStates(Key.Subtract) & KeyStates.Down) != 0;
		bool flag2 = (Keyboard.GetKeyStates(Key.OemPlus) & KeyStates.Down) != 0 || (Keyboard.GetKeyStates(Key.Add) & KeyStates.Down) != 0;
		if (flag && !flag2)
		{
			System.Action<int> action = this.ZoomRequested;
			if (action != null)
			{
				action(-50);
			}
		}
		else if (flag2 && !flag)
		{
			System.Action<int> action2 = this.ZoomRequested;
			if (action2 != null)
			{
				action2(50);
			}
		}
		// The stop is raised only when neither key is held.
		if (!flag2 && !flag)
		{
			System.Action action3 = this.ZoomStopped;
			if (action3 != null)
			{
				action3();
			}
		}
	}

	/// <summary>
	/// Opposite keys on an axis cancel to 0. Pan is x with right positive, tilt is y with up
	/// positive; e.g. W and D together send (60, 60), W and S alone send a stop.
	/// </summary>
	private void UpdatePanTilt()
	{
		bool flag = (Keyboard.GetKeyStates(Key.Up) & KeyStates.Down) != 0 || (Keyboard.GetKeyStates(Key.W) & KeyStates.Down) != 0;
		bool flag2 = (Keyboard.GetKeyStates(Key.Down) & KeyStates.Down) != 0 || (Keyboard.GetKeyStates(Key.S) & KeyStates.Down) != 0;
		bool flag3 = (Keyboard.GetKeyStates(Key.Left) & KeyStates.Down) != 0 || (Keyboard.GetKeyStates(Key.A) & KeyStates.Down) != 0;
		bool flag4 = (Keyboard.GetKeyStates(Key.Right) & KeyStates.Down) != 0 || (Keyboard.GetKeyStates(Key.D) & KeyStates.Down) != 0;
		int num = 0;
		int num2 = 0;
		if (flag && !flag2)
		{
			num2 = 60;
		}
		else if (flag2 && !flag)
		{
			num2 = -60;
		}
		if (flag3 && !flag4)
		{
			num = -60;
		}
		else if (flag4 && !flag3)
		{
			num = 60;
		}
		if (num == 0 && num2 == 0)
		{
			System.Action action = this.StopRequested;
			if (action != null)
			{
				action();
			}
		}
		else
		{
			System.Action<int, int> action2 = this.PanTiltRequested;
			if (action2 != null)
			{
				action2(num, num2);
			}
		}
	}
}
