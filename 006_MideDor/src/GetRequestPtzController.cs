/*
 * Drives a camera's pan, tilt, zoom, focus and presets by sending GET requests to /vb.htm, where
 * the control parameter selects the action and the speed parameter its rate. Each continuous call
 * passes the absolute requested speed through _speedMapper and rounds it, so the sign of the
 * inputs only chooses the direction. Stop sends control 0 with zero speed.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;

internal class GetRequestPtzController : PtzControllerBase
{
	#region Constants

	private const int MinSpeed = 1;
	private const int MaxSpeed = 63;

	#endregion

	#region Fields

	private readonly RangeMapper2 _speedMapper
			= new RangeMapper2(100, 0, 21, 1);

	#endregion

	#region Constructors

	public GetRequestPtzController(ConnectionParameters conParams)
			: base(conParams)
	{
	}

	#endregion

	#region Other Methods

	public override void Reinitialization()
	{
		// Capabilities are set here rather than in the constructor, so they take effect only after
		// Reinitialization runs.
		base.Capabilities.ContiniousFocusSupports =
				base.Capabilities.ManualFocusSupports = true;

		base.Capabilities.ZoomSupports =
				base.Capabilities.ContiniousZoomSupports = true;
	}

	protected override void MoveContinuous(int horizontalSpeed, int verticalSpeed)
	{
		PtzMoveDirection direction = PtzCommandHelper.GetMoveDirection(horizontalSpeed, verticalSpeed);
		int horSpeed = (int)Math.Round(this._speedMapper.ToTarget(Math.Abs(horizontalSpeed)));
		int verSpeed = (int)Math.Round(this._speedMapper.ToTarget(Math.Abs(verticalSpeed)));

		int aSpeed = 0;
		int control = 0;

		if (direction == PtzMoveDirection.Up)
		{
			control = 1;
			aSpeed = verSpeed;
		}
		else if (direction == PtzMoveDirection.Down)
		{
			control = 2;
			aSpeed = verSpeed;
		}
		else if (direction == PtzMoveDirection.Left)
		{
			control = 3;
			aSpeed = horSpeed;
		}
		else if (direction == PtzMoveDirection.Right)
		{
			control = 4;
			aSpeed = horSpeed;
		}
		else
		{
			// Diagonals use the faster of the two axis speeds; if the direction matches none of
			// the four diagonals either, control stays 0, the same code Stop sends, while speed is
			// still filled in.
			aSpeed = Math.Max(horSpeed, verSpeed);

			if (direction == (PtzMoveDirection.Up | PtzMoveDirection.Left))
				control = 5;

			else if (direction == (PtzMoveDirection.Down | PtzMoveDirection.Left))
				control = 6;

			else if (direction == (PtzMoveDirection.Up | PtzMoveDirection.Right))
				control = 7;

			else if (direction == (PtzMoveDirection.Down | PtzMoveDirection.Right))
				control = 8;
		}

		HttpRequestExecutor.ExecuteGetRequest(
				CgiExecutor,
				ConParams,
				$"/vb.htm?control={control}&speed={aSpeed}&point=0");
	}

	public override void Stop()
	{
		HttpRequestExecutor.ExecuteGetRequest(
				CgiExecutor,
				ConParams,
				"/vb.htm?control=0&speed=0&point=0");
	}

	public override void SetPresetPosition(int presetIndex)
	{
		// The point parameter is the zero-based index plus one, e.g. index 0 sends point=1; speed
		// is fixed at 34 for recall.
		HttpRequestExecutor.ExecuteGetRequest(
				CgiExecutor,
				ConParams,
				$"/vb.htm?control=15&speed=34&point={presetIndex + 1}");
	}

	public override string[] GetPresetsNames()
	{
		// Names are generated, not read from the device: always 64 entries, "Preset 1" through
		// "Preset 64", matching the one-based point numbering used by SetPresetPosition.
		string[] res = new string[64];

		for (int i = 0; i < 64; i++)
			res[i] = "Preset " + (i + 1);

		return res;
	}

	protected override void ZoomInContinuous(int requestedSpeed)
	{
		// Zoom in and out use controls 9 and 10, focus far and near use 11 and 12, each with the
		// same mapped, rounded speed as movement.
		int speed = (int)Math.Round(this._speedMapper.ToTarget(Math.Abs(requestedSpeed)));

		HttpRequestExecutor.ExecuteGetRequest(
				CgiExecutor,
				ConParams,
				$"/vb.htm?control=9&speed={speed}&point=0");
	}

	protected override void ZoomOutContinuous(int requestedSpeed)
	{
		int speed = (int)Math.Round(this._speedMapper.ToTarget(Math.Abs(requestedSpeed)));

		HttpRequestExecutor.ExecuteGetRequest(
				CgiExecutor,
				ConParams,
				$"/vb.htm?control=10&speed={speed}&point=0");
	}

	protected override void FocusFarContinuous(int requestedSpeed)
	{
		int speed = (int)Math.Round(this._speedMapper.ToTarget(Math.Abs(requestedSpeed)));

		HttpRequestExecutor.ExecuteGetRequest(
				CgiExecutor,
				ConParams,
				$"/vb.htm?control=11&speed={speed}&point=0");
	}

	protected override void FocusNearContinuous(int requestedSpeed)
	{
		int speed = (int)Math.Round(this._speedMapper.ToTarget(Math.Abs(requestedSpeed)));

		HttpRequestExecutor.ExecuteGetRequest(
				CgiExecutor,
				ConParams,
				$"/vb.htm?control=12&speed={speed}&point=0");
	}

	#endregion
}
