/*
 * Drives one camera digital output through BrinevanCgiClient. Writes go through SetGPIO, and reads
 * parse the Output1 field of the GetGPIO reply.
 */
using MideDor.DevCon.Brinevan.IO;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class DigitalOutputController5 : DigitalOutputsControllerBase
{
	private readonly BrinevanCgiClient _cgiClient;

	public DigitalOutputController5(ConnectionParameters conParams) : base(conParams)
	{
		this._cgiClient = new BrinevanCgiClient(conParams);
		Capabilities.OutputsStatesRequestSupported = true;
	}

	/// <summary>
	/// outputIndex is not used; the call always writes Out1STA. A null reply is only logged, not
	/// thrown.
	/// </summary>
	public override void SetOutput(int outputIndex, int outputValue)
	{
		string text = this._cgiClient.SetGpio(string.Format("Out1STA={0}", outputValue));
		if (text == null)
		{
			ErrorLogger.LogError("25D1810B-8F5B-4425-B705-1311B1680883");
		}
	}

	public override List<DigitalPort> GetOutputsStates()
	{
		string text = this._cgiClient.GetGpio();
		// The lookbehind takes the digits after "Output1=", so "Output1=1" yields "1" and port 0
		// with value 1. With no match, an empty string goes to StringToInt along with 0.
		Match match = Regex.Match(text, "(?<=Output1=)(\\d+)");
		return new List<DigitalPort>
		{
			new DigitalPort(0, Basic.ConvertHelper.StringToInt(match.Value, 0))
		};
	}
}
