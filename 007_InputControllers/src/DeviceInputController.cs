/*
 * Wraps up to three hardware devices (a joystick, a jog dial and a keypad) as one input controller
 * that reports axis changes and button presses through the inherited Raise methods. The device
 * callbacks scale raw readings into double axis values and put every device's buttons into one
 * numbering range: joystick buttons first, then the jog dial's six, then the keypad's. GetAxesMask
 * tells callers which axes exist for the devices given, and GetDefaultConfiguration supplies a
 * starting map from axis directions and button combinations to actions. Dispose calls StopListen.
 */
using AxisJoystickModuleLib;
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.InputControllers;
using Gardalor.InputControllers.Actions;

// ReSharper disable once CheckNamespace
public partial class DeviceInputController : InputControllerEventSource, IInputController, IDisposable
{
// ReSharper restore once CheckNamespace
	#region Fields

	private readonly AxisJoystick _joystick;
	private readonly AxisJogDial _jogDial;
	private readonly AxisKeyPad _keyPad;

	/// <summary>
	/// Reused for every joystick move. It is cleared on each call, so it only ever holds the axes
	/// that changed in the latest move.
	/// </summary>
	private readonly Dictionary<InputControllerAxis, double> _joystickAxes = new Dictionary<InputControllerAxis, double>();
	/// <summary>
	/// Shared by the jog and shuttle callbacks. Each callback clears it first, so it never holds R
	/// and Rx together.
	/// </summary>
	private readonly Dictionary<InputControllerAxis, double> _jogDialAxes = new Dictionary<InputControllerAxis, double>();
	/// <summary>
	/// Taken by reflection from the marker type, so every instance reports the same value.
	/// </summary>
	private readonly Guid _typeGuid = typeof(InputControllerMarker).GUID;
	/// <summary>
	/// Last raw joystick readings, used to report only the axes that moved. They start at 0, so a
	/// first reading of 0 on an axis is not reported.
	/// </summary>
	private int _lastX;
	private int _lastY;
	private int _lastZ;
	/// <summary>
	/// Offset for jog-dial button numbers. It stays 0 when no joystick is given.
	/// </summary>
	private readonly int _joystickButtonCount;
	/// <summary>
	/// Offset added to keypad button numbers. It is 6 when a jog dial is given and 0 otherwise.
	/// </summary>
	private readonly int _jogDialButtonCount;
	private Guid _id;
	public Guid Id { get { return _id; } private set { _id = value; } }

	public Guid TypeGuid { get { return _typeGuid; } }

	private string _name;
	public string Name { get { return _name; } private set { _name = value; } }

	#endregion Fields

	#region Ctor

	/// <summary>
	/// Any argument may be null. Id and Name come from the first non-null device in the order
	/// joystick, jog dial, keypad. If all three are null, Id keeps its default value and Name stays
	/// null.
	/// </summary>
	public DeviceInputController(AxisJoystick joystick, AxisJogDial jogDial, AxisKeyPad keyPad)
	{
		if (joystick != null)
		{
			// Guid.Parse throws if ProductGuid is not in a GUID format, and then no instance is
			// built.
			Id = Guid.Parse(joystick.ProductGuid);
			// ReSharper disable once LocalizableElement
			Name = joystick.Name + " [SDK]";
			_joystick = joystick;
			// Keeping the count lets the jog-dial and keypad handlers number their buttons after
			// the joystick's.
			_joystickButtonCount = joystick.NbrButtons;
		}
		else if (jogDial != null)
		{
			Id = Guid.Parse("1C775686-DE99-4344-ABCC-C8F59A2ACCE5");
			Name = jogDial.Name;
			_jogDialButtonCount = 6;
		}
		else if (keyPad != null)
		{
			Id = Guid.Parse("461536C7-A8B1-4D2F-952F-BF1FD5F8E9B2");
			Name = keyPad.Name;
		}
		// The jog dial and keypad are stored even when a joystick was given, so their buttons and
		// axes are still reported. Only Id and Name depend on which device came first.
		_jogDial = jogDial;
		if (jogDial != null)
		{
			_jogDialButtonCount = 6;
		}
		_keyPad = keyPad;
	}

	#endregion Ctor

	#region IInputController Method Impl

	/// <summary>
	/// Builds the mask from the devices present. For example, a joystick with NbrAxes 2 plus a jog
	/// dial gives X | Y | R | Rx, and with no devices the mask is 0.
	/// </summary>
	public InputControllerAxis GetAxesMask()
	{
		var retVal = (InputControllerAxis)0;
		if (_joystick != null)
		{
			var nbrSdkAxes = _joystick.NbrAxes;
			if (nbrSdkAxes > 0)
			{
				retVal |= InputControllerAxis.X;
			}
			if (nbrSdkAxes > 1)
			{
				retVal |= InputControllerAxis.Y;
			}
			if (nbrSdkAxes > 2)
			{
				retVal |= InputControllerAxis.Z;
			}
		}
		if (_jogDial != null)
		{
			// The jog dial always adds both axes: jog events drive R and shuttle events drive Rx.
			retVal |= InputControllerAxis.R | InputControllerAxis.Rx;
		}
		return retVal;
	}

	/// <summary>
	/// Returns a new list on each call, so callers may change it freely. Axis entries bind each
	/// direction of X, Y, Z, R and Rx to an action. Single numbers bind one combined button index.
	/// Two-number entries pair button 17 or button 16 with buttons 6 to 15, for tours and map
	/// switching.
	/// </summary>
	public List<KeyValuePair<HotInputCombination, ActionTypeBase>> GetDefaultConfiguration()
	{
		// ReSharper disable once UseObjectOrCollectionInitializer
		var list = new List<KeyValuePair<HotInputCombination, ActionTypeBase>>();
		// Axes
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.X, AxisValueSign.Negative), new MoveLeftActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.X, AxisValueSign.Positive), new MoveRightActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Y, AxisValueSign.Negative), new MoveUpActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Y, AxisValueSign.Positive), new MoveDownActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Z, AxisValueSign.Negative), new ZoomOutActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Z, AxisValueSign.Positive), new ZoomInActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.R, AxisValueSign.Positive), new ArchiveNextFrameActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.R, AxisValueSign.Negative), new ArchivePrevFrameActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Rx, AxisValueSign.Positive), new PlayArchiveForwardActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Rx, AxisValueSign.Negative), new PlayArchiveBackwardActionType()));
		// Non-axial buttons
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(12), new SwitchManualRecordActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(18), new FullscreenModeActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(21), new SwitchToExpertModeActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(22), new UserAlarmActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(16), new SelectRightChannelActionType(false)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(19), new SwitchChannelModeActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(0), new AutoFocusActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(1), new FocusNearActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(2), new FocusFarActionType()));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(7), new PresetActionType(1)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(8), new PresetActionType(2)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(9), new PresetActionType(3)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(11), new PresetActionType(5)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(12), new PresetActionType(6)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(13), new PresetActionType(7)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(14), new PresetActionType(8)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(15), new PresetActionType(9)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(6), new PresetActionType(10)));
		// Button 17 held with buttons 7 to 15 and 6 selects tours 1 to 10, in the same order as
		// the single-button presets above.
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(17, 7), new SetTourActionType(1)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(17, 8), new SetTourActionType(2)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(17, 9), new SetTourActionType(3)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(17, 10), new SetTourActionType(4)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(17, 11), new SetTourActionType(5)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(17, 12), new SetTourActionType(6)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(17, 13), new SetTourActionType(7)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(17, 14), new SetTourActionType(8)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(17, 15), new SetTourActionType(9)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(17, 6), new SetTourActionType(10)));
		// The same pattern with button 16 selects values 1 to 10 for the map switcher.
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(16, 7), new SecMapSwitcherActionType(1)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(16, 8), new SecMapSwitcherActionType(2)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(16, 9), new SecMapSwitcherActionType(3)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(16, 10), new SecMapSwitcherActionType(4)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(16, 11), new SecMapSwitcherActionType(5)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(16, 12), new SecMapSwitcherActionType(6)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(16, 13), new SecMapSwitcherActionType(7)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(16, 14), new SecMapSwitcherActionType(8)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(16, 15), new SecMapSwitcherActionType(9)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(16, 6), new SecMapSwitcherActionType(10)));
		list.Add(new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(10), new ArchiveStartStopActionType()));
		return list;
	}

	#endregion IInputController Method Impl

	#region Handler - Handle Events

	/// <summary>
	/// Reports each axis only when its raw value differs from the last one seen. It raises nothing
	/// when no axis changed. Values are divided by 1000, so a raw x of 500 becomes 0.5 and -1000
	/// becomes -1.0.
	/// </summary>
	private void OnJoystickMove(int deviceId, int x, int y, int z)
	{
		_joystickAxes.Clear();
		if (_lastX != x)
		{
			_joystickAxes.Add(InputControllerAxis.X, x/1000.0);
			_lastX = x;
		}
		if (_lastY != y)
		{
			_joystickAxes.Add(InputControllerAxis.Y, y/ 1000.0);
			_lastY = y;
		}
		if (_lastZ != z)
		{
			_joystickAxes.Add(InputControllerAxis.Z, z / 1000.0);
			_lastZ = z;
		}
		// Skipping the event when the dictionary is empty means listeners never receive an empty
		// change set.
		if (_joystickAxes.Count != 0)
		{
			RaiseAxesChanged(_joystickAxes);
		}
	}

	/// <summary>
	/// Sends the jog value and then 0 at once, so listeners see each jog as a single pulse on R
	/// rather than a held deflection. For example, value 3 produces R = 3 and then R = 0.
	/// </summary>
	private void OnJogDialJog(int deviceId, int value)
	{
		_jogDialAxes.Clear();
		_jogDialAxes.Add(InputControllerAxis.R, value);
		RaiseAxesChanged(_jogDialAxes);
		_jogDialAxes[InputControllerAxis.R] = 0;
		RaiseAxesChanged(_jogDialAxes);
	}

	/// <summary>
	/// Scales positive values by 7 and negative values by 8, so 7 gives 1.0, -8 gives -1.0 and 3
	/// gives about 0.43. Unlike jog, the value is held: no reset to 0 is sent.
	/// </summary>
	private void OnJogDialShuttle(int deviceId, int value)
	{
		_jogDialAxes.Clear();
		_jogDialAxes.Add(InputControllerAxis.Rx, value/(value > 0 ? 7.0 : 8.0));
		RaiseAxesChanged(_jogDialAxes);
	}


	/// <summary>
	/// Joystick button numbers are passed through unchanged and take the lowest indices.
	/// </summary>
	private void OnJoystickButtonDown(int deviceId, int button)
	{
		RaiseButtonPressed(button);
	}

	private void OnJoystickButtonUp(int deviceId, int button)
	{
		RaiseButtonReleased(button);
	}

	/// <summary>
	/// Shifts by the joystick's button count. With 12 joystick buttons, jog-dial button 2 is
	/// reported as 14.
	/// </summary>
	private void OnJogDialButtonDown(int deviceId, int button)
	{
		RaiseButtonPressed(_joystickButtonCount + button);
	}

	private void OnJogDialButtonUp(int deviceId, int button)
	{
		RaiseButtonReleased(_joystickButtonCount + button);
	}

	/// <summary>
	/// With 12 joystick buttons and a jog dial, keypad button 3 is reported as 12 + 6 + 3 = 21.
	/// Without a jog dial it would be 15.
	/// </summary>
	private void OnKeyPadButtonDown(int deviceId, int button)
	{
		// Keypad buttons come after joystick and jog-dial buttons. The jog-dial count is 6
		// whenever a jog dial is present, and 0 otherwise.
		RaiseButtonPressed(_joystickButtonCount + _jogDialButtonCount + button);
	}

	private void OnKeyPadButtonUp(int deviceId, int button)
	{
		RaiseButtonReleased(_joystickButtonCount + _jogDialButtonCount + button);
	}

	#endregion

	#region IDisposable Method Impl

	/// <summary>
	/// Stops device listening through StopListen. No other resource is released here.
	/// </summary>
	public void Dispose()
	{
		StopListen();
	}

	#endregion

	#region Events

	public event EventHandler StateChanged;

	/// <summary>
	/// Copies the delegate to a local first, so an unsubscribe on another thread between the null
	/// check and the call cannot cause a null invocation.
	/// </summary>
	protected void OnStateChanged()
	{
		var handler = StateChanged;
		if (handler != null)
		{
			handler(this, EventArgs.Empty);
		}
	}

	public event EventHandler ConfigurationChanged;

	/// <summary>
	/// Uses the same local-copy pattern as OnStateChanged, with empty event arguments.
	/// </summary>
	protected void OnConfigurationChanged()
	{
		var handler = ConfigurationChanged;
		if (handler != null)
		{
			handler(this, EventArgs.Empty);
		}
	}

	#endregion
}

// ReSharper disable once CheckNamespace
internal static class LoggerHolder
// ReSharper restore once CheckNamespace
{
	#region Static Fields

	/// <summary>
	/// A static, writable field shared by all code in the assembly. It is null until something
	/// assigns it.
	/// </summary>
	public static IMcLogger Logger;

	#endregion
}
