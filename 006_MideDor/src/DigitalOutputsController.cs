/*
 * Drives a camera's alarm outputs through the camera client's get and set commands.
 * Reinitialization queries the idle state of outputs 1 and 2, keeps the parsed map and sets the
 * capabilities from it. GetOutputsStates needs that map to turn each physical contact state into
 * active or inactive, so Reinitialization must run first. Before that, _idleStates is null and the
 * lookup fails.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Basic.Device.Alarm.DigitalOutputs;

class LtvTSeriesOutputsController : DigitalOutputsControllerBase
{
	readonly LtvCameraClient _cameraClient;
	Dictionary<int, bool> _idleStates;

	public LtvTSeriesOutputsController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
	{
		_cameraClient = new LtvCameraClient(conParams, null);
	}

	public override void Reinitialization()
	{
		string response = _cameraClient.SendGetCommand("ipcam.event.sink.alarm_out.1.idle_state&ipcam.event.sink.alarm_out.2.idle_state");

		_idleStates = DigitalOutputsParser.ParseIdleStates(response);

		// The count is the number of idle-state entries parsed, so it is smaller than two when the
		// response describes only one output.
		Capabilities.OutputsCount = _idleStates.Count;
		Capabilities.OutputsStatesRequestSupported = true;
	}

	public override List<DigitalPort> GetOutputsStates()
	{
		string response = _cameraClient.SendGetCommand("ipcam.event.sink.alarm_out.1.status&ipcam.event.sink.alarm_out.2.status");

		List<DigitalPort> states = DigitalOutputsParser.ParseOutputsStates(response, _idleStates);

		return states;
	}

	public override void SetOutput(int outputIndex, int state)
	{
		// Only a state of exactly 1 switches the output on. Any other value, including 2 or -1,
		// sends "off".
		bool isOn = state == 1;

		string trigger = isOn ? "on" : "off";

		// Converts the zero-based index to the camera's one-based numbering, so index 0 targets
		// alarm_out.1.
		int outputNumber = outputIndex + 1;

		string command = string.Format(
			"ipcam.event.sink.alarm_out.{0}.trigger={1}",
			outputNumber,
			trigger);

		string response = _cameraClient.SendSetCommand(command);

		// Only a null or empty reply counts as failure. The reply's content is not checked.
		if (string.IsNullOrEmpty(response))
		{
			throw new DigitalOutputsControllerException("Error while changing digital output state - empty response");
		}
	}
}
