/*
 * Drives a PTZ camera over a byte-stream connection by writing command buffers whose byte at index
 * 2 selects the action. Continuous moves, zoom and focus record currentAction and set
 * continuousCommandSent, which makes SendCommand drop every later command until Stop sends the
 * matching stop code (the action value plus one) and clears the flag. MoveTo is a two-step
 * positioning exchange that waits for a reply after each step and refuses to run while a
 * continuous action is active.
 */
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using System.Drawing;
using System.Net.Sockets;

public class OdisIp717PtzController : PtzControllerBase {
	/// <summary>
	/// These are wire codes written into byte 2. Each stop code is the action code plus one, so
	/// MoveRight 7 is stopped with 8, and these values must stay in step with Stop.
	/// </summary>
	private enum Odis_IP717_PtzAction {
		MoveToBegin = 48,
		MoveToEnd = 49,
		MoveRight = 7,
		MoveLeft = 5,
		MoveUp = 1,
		MoveDown = 3,
		MoveRightUp = 11,
		MoveRightDown = 15,
		MoveLeftUp = 9,
		MoveLeftDown = 13,
		ZoomTele = 20,
		ZoomWide = 22,
		FocusNear = 24,
		FocusFar = 26,
	}

	private const int CommandLength = 35;

	public const int PtzPort = 5000;

	private const int MinPosition = 0;

	private const int MaxPosition = 10000;

	/// <summary>
	/// Index of the preset number inside presetCommand, as used by SetPresetPosition.
	/// </summary>
	private const int PresetIndexOffset = 20;

	/// <summary>
	/// Index of the action code inside actionCommand and moveToCommand.
	/// </summary>
	private const int ActionIndexOffset = 2;

	/// <summary>
	/// Byte index where MoveTo writes the 16-bit tilt; pan follows at index 22.
	/// </summary>
	private const int TiltOffset = 20;

	private const int ResetOffset = 20;

	private readonly byte[] presetCommand;

	private readonly byte[] moveToCommand;

	private readonly byte[] actionCommand;

	private OdisConnection connection;

	/// <summary>
	/// Set by the first continuous send and cleared only by Stop or InitializeDevice. While it is
	/// true, SendCommand writes nothing, including preset commands and repeated continuous
	/// commands.
	/// </summary>
	private bool continuousCommandSent;

	/// <summary>
	/// Kept so Stop can derive the stop code. It keeps its last value when a build method receives
	/// an input it does not map.
	/// </summary>
	private Odis_IP717_PtzAction currentAction;

	/// <summary>
	/// The flag is checked before the null checks, so a pending continuous action suppresses even
	/// the error logging. Passing continuous as true arms the flag for later calls.
	/// </summary>
	private void SendCommand(byte[] command, bool continuous = false) {
		if (!continuousCommandSent) {
			if (continuous) {
				continuousCommandSent = true;
			}
			if (connection == null || connection.DataStream == null) {
				Logger.Error("There is no connection of the ODIS-IP717HD PTZ controller. {1822AC60-D69F-4B99-9E50-50EED8D334C9}");
			} else if (command == null) {
				Logger.Error("Entered the empty PTZ command to send.ODIS-IP717HD. {90B17A2B-B6AC-4850-AC40-DC5F94C9374D}");
			} else {
				connection.DataStream.Write(command, 0, command.Length);
			}
		}
	}

	public override void InitializeDevice() {
		PtzCapabilities.ZoomSupports = true;
		PtzCapabilities.ContiniousZoomSupports = true;
		PtzCapabilities.ManualFocusSupports = true;
		PtzCapabilities.ContiniousFocusSupports = true;
		PtzCapabilities.MoveToSupports = true;
		PtzCapabilities.SupportedContiniousMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection)255;
		continuousCommandSent = false;
		connection = new OdisConnection(GetHost(), GetPort(), GetUserName(), GetPassword());
		if (!connection.Connect()) {
			Logger.Error("Error when initializing PTZ ODIS IP717HD {E2EB3ED9-F4FD-4A1C-BEC9-BF7177599DA9}");
		}
		// Runs even when Connect fails; SendCommand's connection checks then decide whether
		// anything is written.
		SetPresetPosition(0);
	}

	public override void CleanUp() {
		if (connection != null) {
			// Setting the field to null makes later SendCommand calls log an error instead of
			// writing to a closed stream.
			connection.Close();
			connection = null;
		}
	}

	public override string[] GetPresetsNames() {
		return presetNames;
	}

	public override void SetPresetPosition(int presetIndex) {
		// Only the low byte of presetIndex is kept, so 258 becomes 2.
		presetCommand[20] = (byte)presetIndex;
		SendCommand(presetCommand);
	}

	public override void Stop() {
		// Byte arithmetic gives the stop code: after ZoomTele (20) it sends 21, and after
		// MoveLeftDown (13) it sends 14.
		byte stopAction = (byte)currentAction;
		stopAction++;
		actionCommand[2] = stopAction;
		// Cleared before sending, because otherwise SendCommand would drop the stop command
		// itself.
		continuousCommandSent = false;
		SendCommand(actionCommand);
	}

	/// <summary>
	/// Only the signs of pan and tilt select the direction; their magnitude is not written into the
	/// command.
	/// </summary>
	protected override void ContinuousMove(int pan, int tilt) {
		byte[] command = BuildMoveCommand(pan, tilt);
		SendCommand(command, true);
	}

	protected override void ZoomIn(int speed) {
		// The speed argument is not used; the shared action buffer is sent with the ZoomTele code.
		byte[] command = BuildZoomCommand(Basic.Device.Ptz.Enums.PtzAction.ZoomIn);
		SendCommand(command, true);
	}

	protected override void ZoomOut(int speed) {
		byte[] command = BuildZoomCommand(Basic.Device.Ptz.Enums.PtzAction.ZoomOut);
		SendCommand(command, true);
	}

	public override void MoveTo(Point point, Size frameSize) {
		// Checked first because the two round trips below read replies from DataStream, and a
		// dropped send would leave them waiting.
		if (continuousCommandSent || connection == null || connection.DataStream == null) {
			Logger.Error("MoveTo cannot run without a connection or while a continuous action is active. ODIS-IP717HD.");
			return;
		}
		int halfWidth = frameSize.Width / 2;
		int halfHeight = frameSize.Height / 2;
		// Offsets are measured from the frame centre: a 1920x1080 frame and point (1440, 270) give
		// pan 480 and tilt -270 before scaling.
		int pan = point.X - halfWidth;
		int tilt = point.Y - halfHeight;
		// Scaled from the half-frame range onto 0..MaxPosition with the invert flag, then
		// truncated to short to fit the 16-bit field.
		pan = (short)MathUtil.Scale(pan, 0, halfWidth, 0, 10000, invert: true);
		tilt = (short)MathUtil.Scale(tilt, 0, halfHeight, 0, 10000, invert: true);
		int offset = 20;
		ByteReader writer = new ByteReader();
		// The first step uses code 48 (MoveToBegin), with tilt at byte 20 and pan at byte 22.
		moveToCommand[2] = 48;
		((IByteReader)writer).WriteInt16(tilt, moveToCommand, offset);
		offset += 2;
		((IByteReader)writer).WriteInt16(pan, moveToCommand, offset);
		byte[] response = new byte[moveToCommand.Length];
		SendCommand(moveToCommand);
		// Blocks for a reply as long as the command buffer before the second step is sent.
		StreamHelper.ReadExactly(connection.DataStream, response, response.Length);
		// The second step uses code 49 (MoveToEnd) and zeroes the tilt field; the pan bytes from
		// the first step stay in the buffer.
		moveToCommand[2] = 49;
		((IByteReader)writer).WriteInt16(0, moveToCommand, 20);
		SendCommand(moveToCommand);
		StreamHelper.ReadExactly(connection.DataStream, response, response.Length);
	}

	protected override void FocusFar2(int speed) {
		byte[] command = BuildFocusCommand(Basic.Device.Ptz.Enums.PtzAction.FocusFar);
		SendCommand(command, true);
	}

	protected override void FocusNear2(int speed) {
		byte[] command = BuildFocusCommand(Basic.Device.Ptz.Enums.PtzAction.FocusNear);
		SendCommand(command, true);
	}

	/// <summary>
	/// Combinations are checked in order. When both pan and tilt are 0, no branch matches and the
	/// previous action code is sent again.
	/// </summary>
	private byte[] BuildMoveCommand(int pan, int tilt) {
		if (pan > 0 && tilt > 0) {
			currentAction = Odis_IP717_PtzAction.MoveRightUp;
		} else if (pan > 0 && tilt < 0) {
			currentAction = Odis_IP717_PtzAction.MoveRightDown;
		} else if (pan < 0 && tilt > 0) {
			currentAction = Odis_IP717_PtzAction.MoveLeftUp;
		} else if (pan < 0 && tilt < 0) {
			currentAction = Odis_IP717_PtzAction.MoveLeftDown;
		} else if (pan > 0 && tilt == 0) {
			currentAction = Odis_IP717_PtzAction.MoveRight;
		} else if (pan < 0 && tilt == 0) {
			currentAction = Odis_IP717_PtzAction.MoveLeft;
		} else if (pan == 0 && tilt > 0) {
			currentAction = Odis_IP717_PtzAction.MoveUp;
		} else if (pan == 0 && tilt < 0) {
			currentAction = Odis_IP717_PtzAction.MoveDown;
		}
		actionCommand[2] = (byte)currentAction;
		return actionCommand;
	}

	/// <summary>
	/// Actions other than ZoomIn and ZoomOut leave currentAction unchanged.
	/// </summary>
	private byte[] BuildZoomCommand(Basic.Device.Ptz.Enums.PtzAction action) {
		switch (action) {
			case Basic.Device.Ptz.Enums.PtzAction.ZoomIn:
				currentAction = Odis_IP717_PtzAction.ZoomTele;
				break;
			case Basic.Device.Ptz.Enums.PtzAction.ZoomOut:
				currentAction = Odis_IP717_PtzAction.ZoomWide;
				break;
		}
		actionCommand[2] = (byte)currentAction;
		return actionCommand;
	}

	private byte[] BuildFocusCommand(Basic.Device.Ptz.Enums.PtzAction action) {
		// FocusNear maps to 24 and FocusFar to 26; any other action keeps the previous
		// currentAction.
		if (action != Basic.Device.Ptz.Enums.PtzAction.FocusNear) {
			if (action == Basic.Device.Ptz.Enums.PtzAction.FocusFar) {
				currentAction = Odis_IP717_PtzAction.FocusFar;
			}
		} else {
			currentAction = Odis_IP717_PtzAction.FocusNear;
		}
		actionCommand[2] = (byte)currentAction;
		return actionCommand;
	}
}
