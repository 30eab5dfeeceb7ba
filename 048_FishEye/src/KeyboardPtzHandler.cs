/*
 * Turns WPF key presses into pan/tilt, zoom, center and zoom-release events. Each press is routed
 * by key group, and the handler then reads the live state of the whole group rather than the key
 * that fired, so held combinations combine and opposing keys cancel.
 */
using System;
using System.Windows.Input;

internal class KeyboardPtzHandler : PtzControlBase
{
	public event Action<int, int> panTiltHandler;

	public event Action<int> zoomStepHandler;

	public event Action centerHandler;

	public event Action zoomReleaseHandler;

	public void OnPreviewKeyDown(object sender, EventArgs args)
	{
		// The cast throws InvalidCastException if the event arguments are not KeyEventArgs.
		var key = ((KeyEventArgs)args).Key;
		ProcessKey(key);
	}

	private void ProcessKey(Key key)
	{
		switch (key)
		{
			case Key.Up:
			case Key.Down:
			case Key.Left:
			case Key.Right:
			case Key.A:
			case Key.D:
			case Key.S:
			case Key.W:
				ProcessPanTiltKey();
				return;
			default:
				// Keys outside both groups are ignored.
				if (key == Key.OemPlus || key == Key.Add || key == Key.OemMinus || key == Key.Subtract)
				{
					ProcessZoomKey();
					return;
				}
				break;
		}
	}

	private static bool IsKeyDown(Key key)
	{
		return (Keyboard.GetKeyStates(key) & KeyStates.Down) != 0;
	}

	private void ProcessZoomKey()
	{
		var flag = IsKeyDown(Key.OemMinus) || IsKeyDown(Key.Subtract);
		var flag2 = IsKeyDown(Key.OemPlus) || IsKeyDown(Key.Add);
		// With minus alone held this sends -50, with plus alone +50, and with neither held it
		// sends release. With both held, no event is raised.
		if (flag && !flag2)
		{
			var zoomStep = zoomStepHandler;
			if (zoomStep != null)
			{
				zoomStep(-50);
			}
		}
		else if (flag2 && !flag)
		{
			var zoomStep2 = zoomStepHandler;
			if (zoomStep2 != null)
			{
				zoomStep2(50);
			}
		}
		if (!flag2 && !flag)
		{
			var zoomRelease = zoomReleaseHandler;
			if (zoomRelease != null)
			{
				zoomRelease();
			}
		}
	}

	private void ProcessPanTiltKey()
	{
		var flag = IsKeyDown(Key.Up) || IsKeyDown(Key.W);
		var flag2 = IsKeyDown(Key.Down) || IsKeyDown(Key.S);
		var flag3 = IsKeyDown(Key.Left) || IsKeyDown(Key.A);
		var flag4 = IsKeyDown(Key.Right) || IsKeyDown(Key.D);
		var num = 0;
		var num2 = 0;
		// For example, W and Right held give tilt 60 and pan 60, so panTilt(60, 60) fires. Up and
		// Down held together give zero tilt, and with no side key the result is center.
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
			var center = centerHandler;
			if (center != null)
			{
				center();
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
	}
}
