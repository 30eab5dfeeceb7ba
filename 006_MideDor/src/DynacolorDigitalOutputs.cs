/*
 * Drives the camera's digital outputs through an alarm client. Reinitialization reads the output
 * count, SetOutput writes one output's mode, and GetOutputsStates unpacks a single bit mask of
 * states.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

internal class DynacolorDigitalOutputs : DigitalOutputsControllerBase
{
	readonly DynacolorAlarmClient alarmClient;

	public DynacolorDigitalOutputs(ConnectionParameters conParams)
		: base(conParams)
	{
		alarmClient =
			new DynacolorAlarmClient(conParams);
	}

	/// <summary>
	/// This must run before GetOutputsStates, because the count read here limits how many bits are
	/// unpacked.
	/// </summary>
	public override void Reinitialization()
	{
		Capabilities.OutputsStatesRequestSupported = true;
		Capabilities.OutputsCount = GetOutputsCount();
	}

	int GetOutputsCount()
	{
		return alarmClient.RequestValue("getOutSlots");
	}

	public override void SetOutput(int id, int state)
	{
		this.alarmClient.SetAlarmOutput(id, state);
	}

	public override List<DigitalPort> GetOutputsStates()
	{
		var response =
			this.alarmClient.RequestValue("getOutStates");

		return ParseOutputStates(response);
	}

	/// <summary>
	/// Bit i of the mask is output i. Mask 5 (binary 101) with three outputs gives states 1, 0 and
	/// 1, and any bits above OutputsCount are ignored.
	/// </summary>
	List<DigitalPort> ParseOutputStates(int states)
	{
		var res = new List<DigitalPort>();

		for (int index = 0;
			index < Capabilities.OutputsCount;
			index++)
		{
			int state = (states >> index) & 1;
			res.Add(new DigitalPort(index, state));
		}

		return res;
	}
}
