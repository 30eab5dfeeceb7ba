/*
 * Drives a Bosch camera's pan, tilt, zoom, focus and presets over RCP. Each operation updates one
 * of four reusable packet objects, whose ToString renders a hex string. SendCommandGetPayload
 * wraps that string as a CONF_BICOM_COMMAND write, sends it with an HTTP GET and returns the
 * response text. The packet fields are created only in Reinitialization, so it must run before any
 * move, zoom, focus or preset call. PtzMoveCommand keeps pan, tilt and zoom together, so every
 * send from it carries all three last-set values.
 */
using System;
using Basic.Device.Ptz.Enums;
using MideDor.DevCon.Bosch.RemoteControlProtocol;
using Gardalor.RealTimeFrameProviding;

class PtzController10 : PtzControllerBase
{
	/// <summary>
	/// Shared by pan/tilt and zoom calls. A zoom send also repeats the last pan and tilt bytes, and
	/// a pan/tilt send repeats the last zoom byte, until the matching Reset clears them.
	/// </summary>
	private PtzMoveCommand _OpcodePan;
	private FocusCommand _OpcodeFocus;
	private PresetStorePacket _PosPreset;
	private PresetRecallPacket _GotoPreset;

	public PtzController10(ConnectionParameters conParams)
		: base(conParams)
	{
	}

	public override void Reinitialization()
	{
		// Passes 30 to the base preset-name setup; GetPresetsNames returns whatever that leaves in
		// PresetNames.
		base.InitPresetNames(30);

		_OpcodePan = new PtzMoveCommand();
		_OpcodeFocus = new FocusCommand();
		_PosPreset = new PresetStorePacket();
		_GotoPreset = new PresetRecallPacket();

		Capabilities.ZoomSupports = true;
		Capabilities.ContiniousZoomSupports = true;
		Capabilities.ManualFocusSupports = true;
		Capabilities.ContiniousFocusSupports = true;
	}

	public override string[] GetPresetsNames()
	{
		return PresetNames;
	}

	public override void SetPresetPosition(int preset)
	{
		_PosPreset.SetPreset(preset);

		// A store packet goes first. Only when the reply text contains "<err>" is a recall packet
		// for the same preset number sent, and that second reply is discarded.
		var response = SendCommandGetPayload(_PosPreset);
		if (response.Contains("<err>"))
		{
			_GotoPreset.SetPreset(preset);
			_ = SendCommandGetPayload(_GotoPreset);
		}
	}

	protected override void ResetPanTilt()
	{
		_OpcodePan.ResetPanTilt();
		_ = SendCommandGetPayload(_OpcodePan);
	}

	protected override void ResetZoom()
	{
		_OpcodePan.ResetZoom();
		_ = SendCommandGetPayload(_OpcodePan);
	}

	protected override void ResetFocus()
	{
		_OpcodeFocus.ResetFocus();
		_ = SendCommandGetPayload(_OpcodeFocus);
	}

	protected override void MoveContinuous(int panSpeed, int tiltSpeed)
	{
		_OpcodePan.SetPanTilt(panSpeed, tiltSpeed);
		_ = SendCommandGetPayload(_OpcodePan);
	}

	protected override void ZoomInContinuous(int speed)
	{
		_OpcodePan.SetZoom(PtzAction.ZoomIn, speed);
		_ = SendCommandGetPayload(_OpcodePan);
	}

	protected override void ZoomOutContinuous(int speed)
	{
		_OpcodePan.SetZoom(PtzAction.ZoomOut, speed);
		_ = SendCommandGetPayload(_OpcodePan);
	}

	protected override void FocusNearContinuous(int speed)
	{
		_OpcodeFocus.ApplyFocusAction(PtzAction.FocusNear);
		_ = SendCommandGetPayload(_OpcodeFocus);
	}

	protected override void FocusFarContinuous(int speed)
	{
		_OpcodeFocus.ApplyFocusAction(PtzAction.FocusFar);
		_ = SendCommandGetPayload(_OpcodeFocus);
	}

	private static string BuildCommand(RcpPacket packet)
	{
		// Wraps the packet's hex text as an octet payload written to CONF_BICOM_COMMAND, with 1
		// passed through to the helper as given.
		var command = RcpCommandHelper.CreateRcpString<RcpPacket>(Bosch_RCP_Commands.CONF_BICOM_COMMAND,
			Bosch_RCP_PayloadType.P_OCTET, Bosch_RCP_Direction.WRITE, 1, packet);
		return command;
	}

	private string SendCommandGetPayload(RcpPacket packet)
	{
		var command = BuildCommand(packet);
		// The raw response text is returned unparsed; of the callers shown, only SetPresetPosition
		// inspects it.
		var response = HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, command);
		return response;
	}
}

internal abstract class RcpPacket
{
	protected const byte StartByte = 0x80;

	protected abstract ushort Length { get; }

	protected abstract ushort ObjectId { get; }

	protected abstract byte Operation { get; }

	/// <summary>
	/// Renders the common header: "0x", then StartByte as 2 hex digits, Length and ObjectId as 4
	/// each, and Operation as 2. For example, PtzMoveCommand gives "0x800006011085" before its data
	/// bytes.
	/// </summary>
	public override string ToString()
	{
		return string.Format("0x{0:x2}{1:x4}{2:x4}{3:x2}", StartByte, Length, ObjectId, Operation);
	}
}

internal class PresetRecallPacket : RcpPacket
{
	private ushort _preset;

	private ushort Reserved => 0;

	protected override ushort Length => 6;

	/// <summary>
	/// The preset number is ORed into the low bits of 0x200, so preset 5 gives 0x205.
	/// </summary>
	protected override ushort ObjectId => (ushort)(0x200 | _preset);

	protected override byte Operation => 0x81;

	public void SetPreset(int preset)
	{
		_preset = (ushort)preset;
	}

	public override string ToString()
	{
		// Replaces the base layout: ObjectId is printed in 3 hex digits followed by a 1-digit
		// Reserved zero, so preset 5 yields "0x800006205081".
		return string.Format("0x{0:x2}{1:x4}{2:x3}{3:x1}{4:x2}", StartByte, Length, ObjectId, Reserved, Operation);
	}
}

internal class PresetStorePacket : RcpPacket
{
	private const ushort StoreCommand = 7;
	private const ushort StoreArgument = 5;

	private int _preset;

	protected override ushort Length => 2;

	protected override ushort ObjectId => 0x1B0;

	protected override byte Operation => 0x80;

	public void SetPreset(int preset)
	{
		// Stored one higher than the given preset, so preset 0 is sent as 01.
		_preset = preset + 1;
	}

	public override string ToString()
	{
		var result = base.ToString();
		// Appends command, argument and preset as 2 hex digits each; preset 0 gives "070501" after
		// the header.
		result += string.Format("{0:x2}{1:x2}{2:x2}", StoreCommand, StoreArgument, _preset);
		return result;
	}
}

internal class FocusCommand : RcpPacket
{
	private byte _focusState;

	protected override ushort Length => 4;

	protected override ushort ObjectId => 0x1F0;

	protected override byte Operation => 0x82;

	public override string ToString()
	{
		var result = base.ToString();
		// The data is a zero byte followed by the focus state byte.
		result += string.Format("{0:x2}{1:x2}", (byte)0, _focusState);
		return result;
	}

	public void ApplyFocusAction(PtzAction action)
	{
		// Each focus action combines its bit with the existing state through SetBit. Only
		// ResetFocus writes zero to the state.
		switch (action)
		{
			case PtzAction.FocusNear:
				_focusState = (byte)BitOperations.SetBit(_focusState, 1);
				return;
			case PtzAction.FocusFar:
				_focusState = (byte)BitOperations.SetBit(_focusState, 0);
				return;
			default:
				throw new NotSupportedException(string.Format("Bosch: неизвестная команда Focus: {0}", action));
		}
	}

	public void ResetFocus()
	{
		_focusState = 0;
	}
}

internal class PtzMoveCommand : RcpPacket
{
	public byte PanValue { get; private set; }

	public byte TiltValue { get; private set; }

	public byte ZoomValue { get; private set; }

	protected override ushort Length => 6;

	protected override ushort ObjectId => 0x110;

	protected override byte Operation => 0x85;

	public override string ToString()
	{
		var result = base.ToString();
		result += string.Format("{0:x2}", PanValue);
		result += string.Format("{0:x2}", TiltValue);
		result += string.Format("{0:x2}", ZoomValue);
		return result;
	}

	public void SetPanTilt(int panSpeed, int tiltSpeed)
	{
		// Direction comes from PtzCommandHelper: Right sets pan direction 1 and Up sets tilt
		// direction 1, and anything else gives 0. The magnitude uses the absolute speed.
		var direction = PtzCommandHelper.GetMoveDirection(panSpeed, tiltSpeed);
		var panDirection = direction.HasFlag(PtzMoveDirection.Right) ? 1 : 0;
		var tiltDirection = direction.HasFlag(PtzMoveDirection.Up) ? 1 : 0;
		var pan = ScaleSpeed(Math.Abs(panSpeed), 0, 15);
		var tilt = ScaleSpeed(Math.Abs(tiltSpeed), 0, 15);
		PanValue = BuildSpeedByte(panDirection, pan);
		TiltValue = BuildSpeedByte(tiltDirection, tilt);
	}

	public void SetZoom(PtzAction action, int speed)
	{
		int direction;
		switch (action)
		{
			case PtzAction.ZoomIn:
				direction = 1;
				break;
			case PtzAction.ZoomOut:
				direction = 0;
				break;
			default:
				// An unknown action throws before ZoomValue is touched, so the previous zoom byte
				// stays in the packet.
				throw new NotSupportedException(string.Format("Bosch: неизвестная команда Zoom: {0}", action));
		}

		// Zoom uses the target range 1–7, whereas pan and tilt use 0–15.
		var zoom = ScaleSpeed(speed, 1, 7);
		ZoomValue = BuildSpeedByte(direction, zoom);
	}

	public void ResetPanTilt()
	{
		PanValue = 0;
		TiltValue = 0;
	}

	public void ResetZoom()
	{
		ZoomValue = 0;
	}

	private static byte ScaleSpeed(int speed, byte min, byte max)
	{
		var value = RangeMapper2.ToTarget(speed, 0d, 100d, min, max);
		// Math.Round uses banker's rounding by default, so a mapped 7.5 becomes 8 and 6.5 becomes
		// 6.
		return (byte)Math.Round(value);
	}

	private static byte BuildSpeedByte(int direction, byte speed)
	{
		byte result = 0;
		// Direction goes in through SetBits at bit index 7, then the speed is ORed in. Speeds top
		// out at 15 or 7, so they stay within the low four bits.
		result = (byte)BitOperations.SetBits(result, 7, direction);
		result |= speed;
		return result;
	}
}
