/*
 * Turns serial frames from a joystick listener into axis-change and button notifications for the
 * input controller framework. StartListen attaches a frame handler to the listener and then opens
 * it. Each frame goes to ParseCommand, which checks the start byte and then treats the frame as a
 * stop, an extended button command or a motion command. Motion values pass through Move, which
 * compares them with four cached axis values and reports only the axes that changed. StopListen
 * and Dispose detach the handler and close the listener, and errors while opening or closing are
 * logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using Gardalor.InputControllers;
using Gardalor.InputControllers.Actions;
using InputControllers.Microdigital.PelcoD;

public class MicrodigitalPelcoDController : InputControllerNotifier, IInputController, IDisposable
{
	/// <summary>
	/// Supplied by the constructor and used for the controller's whole life; every frame arrives
	/// through its FrameReceived event.
	/// </summary>
	private readonly IInputListener _joystickTypeHandle;


	/// <summary>
	/// Last axis values reported to subscribers. They start at 0, so a first all-zero frame reports
	/// nothing and the first nonzero frame is reported.
	/// </summary>
	private double _currentPan;
	private double _currentTilt;
	private double _currentZoom;
	private double _currentFocus;


	private readonly Guid _id;
	public Guid Id => _id;

	/// <summary>
	/// The type identity comes from the GUID of InputControllerFinder, not of this class.
	/// </summary>
	public Guid TypeGuid => typeof (InputControllerFinder).GUID;


	public string Name => "Microdigital WTX-1200A [Main Monitor]";

	/// <summary>
	/// These are exactly the four axes that Move can report.
	/// </summary>
	public InputControllerAxis GetAxesMask()
	{
		return InputControllerAxis.X | InputControllerAxis.Y | InputControllerAxis.Zoom | InputControllerAxis.Focus;
	}

	/// <summary>
	/// Builds a new list on each call. Axis signs map to directions, so X at Max moves left and
	/// Zoom at Min zooms in. Combinations 1 to 10 recall presets 1 to 10, and 71 to 80 select tours
	/// 1 to 10, so 71 selects tour 1.
	/// </summary>
	public List<KeyValuePair<HotInputCombination, ActionTypeBase>> GetDefaultConfiguration()
	{
		return new List<KeyValuePair<HotInputCombination, ActionTypeBase>>()
		{
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.X, AxisValueSign.Max), new MoveLeftActionType()),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.X, AxisValueSign.Min), new MoveRightActionType()),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Y, AxisValueSign.Min), new MoveUpActionType()),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Y, AxisValueSign.Max), new MoveDownActionType()),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Zoom, AxisValueSign.Min), new ZoomInActionType()),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Zoom, AxisValueSign.Max), new ZoomOutActionType()),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Focus, AxisValueSign.Max), new FocusNearActionType()),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Focus, AxisValueSign.Min), new FocusFarActionType()),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(1), new PresetActionType(1)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(2), new PresetActionType(2)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(3), new PresetActionType(3)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(4), new PresetActionType(4)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(5), new PresetActionType(5)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(6), new PresetActionType(6)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(7), new PresetActionType(7)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(8), new PresetActionType(8)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(9), new PresetActionType(9)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(10), new PresetActionType(10)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(71), new SetTourActionType(1)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(72), new SetTourActionType(2)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(73), new SetTourActionType(3)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(74), new SetTourActionType(4)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(75), new SetTourActionType(5)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(76), new SetTourActionType(6)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(77), new SetTourActionType(7)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(78), new SetTourActionType(8)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(79), new SetTourActionType(9)),
			new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(80), new SetTourActionType(10))
		};
	}


	/// <summary>
	/// Nothing is read until StartListen is called.
	/// </summary>
	public MicrodigitalPelcoDController(Guid id, IInputListener joystickTypeHandle)
	{
		_id = id;
		_joystickTypeHandle = joystickTypeHandle;
	}

	#region Listening

	public void Dispose()
	{
		StopListen();
	}

	public void StartListen()
	{
		// The handler is attached before the listener opens so no early frame is missed. If
		// opening fails, the error is logged and the handler stays attached.
		_joystickTypeHandle.FrameReceived += _joystickTypeHandle_OnParseDataFromJoysticToPc;
		try
		{
			_joystickTypeHandle.StartListen();
		}
		catch (Exception e)
		{
			LoggerHolder.Logger.LogException(e, "Error while opening COM port");
		}
	}

	public void StopListen()
	{
		// The handler is detached first so no frame is parsed while the listener closes.
		_joystickTypeHandle.FrameReceived -= _joystickTypeHandle_OnParseDataFromJoysticToPc;
		try
		{
			_joystickTypeHandle.StopListen();
		}
		catch (Exception e)
		{
			LoggerHolder.Logger.LogException(e, "Error while closing COM port");
		}
	}

	private void _joystickTypeHandle_OnParseDataFromJoysticToPc(object sender, SerialFrameEventArgs args)
	{
		ParseCommand(args.Frame);
	}

	/// <summary>
	/// Reads indexes 0 and 2 to 5, so the frame must hold at least six bytes; index 1 is never
	/// read.
	/// </summary>
	private void ParseCommand(SerialBufferSegment command)
	{
		byte startByte = command[0];

		// A frame that does not start with 0xFF is logged in hex and dropped, and the axis state
		// is left unchanged.
		if (startByte != 0xFF)
		{
			LoggerHolder.Logger.LogInfo($"Got wrong starting byte = {startByte.ToString("X2")}");
			return;
		}

		byte byte1 = command[2];
		byte byte2 = command[3];
		byte byte3 = command[4];
		byte byte4 = command[5];

		// When both command bytes and both data bytes are zero, the frame means stop. Every axis
		// that was nonzero is then reported back at 0.
		if (byte1 == 0 && byte2 == 0 && byte3 == 0 && byte4 == 0)
		{
			Move(0, 0, 0, 0);
			return;
		}

		CommandByte1Functions cmdByte1 = (CommandByte1Functions) byte1;
		CommandByte2Functions cmdByte2 = (CommandByte2Functions) byte2;
		// A frame is extended only when command 1 is None and command 2 has the Extended flag. If
		// command 1 is nonzero, the frame takes the default path even when the Extended bit is
		// set.
		if (cmdByte1 == CommandByte1Functions.None)
		{
			if (cmdByte2.HasFlag(CommandByte2Functions.Extended))
			{
				// The raw command 2 byte is passed on, so the switch below matches the whole byte
				// value and not just the flag.
				HandleExtendedCommand(byte2, byte4);
				return;
			}
		}

		HandleDefaultCommand(cmdByte1, cmdByte2, byte3, byte4);
	}


	private void HandleExtendedCommand(byte cmdCode, byte byte4)
	{
		switch (cmdCode)
		{
			// A press is followed at once by a release of the button numbered by data 2, so one
			// frame gives one click; data 2 = 3 clicks button 3.
			case 0x07:
				OnButtonPressed(byte4);
				OnButtonReleased(byte4);
				break;
			default:
				LoggerHolder.Logger.LogInfo($"Got wrong extended command byte = {cmdCode.ToString("X2")}");
				break;
		}
	}

	/// <summary>
	/// Pan speed comes from data 1 and tilt speed from data 2. Zoom and focus carry no speed in the
	/// frame, so a fixed 0x3F is used to produce a full-scale value.
	/// </summary>
	private void HandleDefaultCommand(CommandByte1Functions commandByte1, CommandByte2Functions commandByte2, byte byte3,
		byte byte4)
	{
		double panVal = PelcoDConversions.ComputeAxisValue(commandByte2, CommandByte2Functions.Left, CommandByte2Functions.Right, byte3);
		double tiltVal = PelcoDConversions.ComputeAxisValue(commandByte2, CommandByte2Functions.Down, CommandByte2Functions.Up, byte4);
		double zoomVal = PelcoDConversions.ComputeAxisValue(commandByte2, CommandByte2Functions.ZoomOut, CommandByte2Functions.ZoomIn, 0x3F);
		// Focus stays 0 unless a focus flag is set. FocusNear in command 1 is checked first, so it
		// wins when both are set: near gives a negative value and far a positive one.
		double focusVal = 0;
		if (commandByte1.HasFlag(CommandByte1Functions.FocusNear))
		{
			focusVal = -PelcoDConversions.NormalizeAxis(0x3F);
		}
		else if (commandByte2.HasFlag(CommandByte2Functions.FocusFar))
		{
			focusVal = PelcoDConversions.NormalizeAxis(0x3F);
		}

		Move(panVal, tiltVal, zoomVal, focusVal);
	}

	/// <summary>
	/// The 0.001 threshold drops repeats and tiny changes. For example, with pan cached at 0.5, a
	/// new value of 0.5005 is not reported and the cache keeps 0.5. Each cache is updated before
	/// the event fires.
	/// </summary>
	private void Move(double panVal, double tiltVal, double zoomVal, double focusVal)
	{
		Dictionary<InputControllerAxis, double> axesValues = new Dictionary<InputControllerAxis, double>(4);
		if (Math.Abs(panVal - _currentPan) > 0.001)
		{
			_currentPan = panVal;
			axesValues.Add(InputControllerAxis.X, _currentPan);
		}

		if (Math.Abs(tiltVal - _currentTilt) > 0.001)
		{
			_currentTilt = tiltVal;
			axesValues.Add(InputControllerAxis.Y, _currentTilt);
		}

		if (Math.Abs(zoomVal - _currentZoom) > 0.001)
		{
			_currentZoom = zoomVal;
			axesValues.Add(InputControllerAxis.Zoom, _currentZoom);
		}

		if (Math.Abs(focusVal - _currentFocus) > 0.001)
		{
			_currentFocus = focusVal;
			axesValues.Add(InputControllerAxis.Focus, _currentFocus);
		}

		// When no axis changed, no event fires, so a stream of identical frames produces one
		// notification at most.
		if (axesValues.Count > 0)
		{
			OnAxisStateChanged(axesValues);
		}
	}
	#endregion
}
