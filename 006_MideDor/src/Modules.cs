/*
 * Controls one camera alarm output over HTTP. RequestsExecutor reads the output by posting a
 * sensor-config query and passing the reply to SensorOutputParser, which turns the digit after
 * <sendetIOtype> into a port-0 DigitalPort. It sets the output by posting the new state to the
 * alarm-config endpoint. WatchdogFrameProvider records each output change and, once an output has
 * been at 1 for five seconds, switches it back to 0.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using System.Text.RegularExpressions;
using Basic.Exceptions;

public static class SensorOutputParser
{
	#region Fields

	/// <summary>
	/// Captures the first digit after the tag, e.g. a reply containing "&lt;sendetIOtype&gt;1"
	/// gives status 1.
	/// </summary>
	private static readonly Regex _sendetIORegex = new Regex(@"<sendetIOtype>(?<status>\d)");

	#endregion Fields

	#region Methods: Public

	public static DigitalPort ParseOutputState(string responseStr)
	{
		Match match = _sendetIORegex.Match(responseStr);
		// A missing tag or an unparsable digit raises ParsingException instead of producing a
		// default state.
		if (!match.Success || !int.TryParse(match.Groups["status"].Value, out int status))
		{
			throw new ParsingException("Не удалось получить состояние тревожных входов с камеры BSP PTZ20 xxx серии.");
		}
		return new DigitalPort(0, status);
	}

	#endregion Methods
}

public class WatchdogFrameProvider : BaseKeepAliveLoop
{
	#region Constants

	private const int CmdIntervalMS = 5_000;

	#endregion Constants

	#region Fields

	/// <summary>
	/// Shared between OnKeepAliveReceived and KeepAliveLoop, together with _cmdSent.
	/// </summary>
	private volatile int _lastCmdSendTime;
	private volatile bool _cmdSent;

	#endregion Fields

	#region Constructors: Public

	public WatchdogFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	#endregion Constructors

	#region Properties: Protected

	protected override bool RequiresKeepAlive
	{
		get
		{
			return true;
		}
	}

	#endregion Properties

	#region Methods: Protected

	protected override void OnKeepAliveReceived(int portIndex, int newStatus)
	{
		_lastCmdSendTime = Environment.TickCount;
		_cmdSent = newStatus == 1;
		// The incoming index is 1-based and is shifted to 0-based for the base class, so the
		// watchdog's index 1 becomes port 0.
		portIndex--;
		base.ChangeOutputState(portIndex, newStatus);
	}

	protected override void KeepAliveLoop()
	{
		while (!isOutputRequestThreadStarted && !IsStopPending())
		{
			// With the 500 ms poll, a reset fires about 5 to 5.5 seconds after the output went to
			// 1; the reset sets _cmdSent to false, so it fires once per activation.
			if (_cmdSent && TimeoutChecker.IsTimeoutElapsed(_lastCmdSendTime, CmdIntervalMS))
			{
				OnDigitalUserOutputTimerEvent();
			}
			System.Threading.Thread.Sleep(500);
		}
	}

	#endregion Methods

	#region Methods: Private

	private void OnDigitalUserOutputTimerEvent()
	{
		OnKeepAliveReceived(1, 0);
	}

	#endregion Methods
}

public class RequestsExecutor : DigitalOutputsControllerBase
{
	#region Fields

	private readonly ConnectionParameters _connParams;

	#endregion Fields

	#region Constructors: Public

	public RequestsExecutor(ConnectionParameters connParams) : base(connParams)
	{
		_connParams = connParams;
	}

	#endregion Constructors

	#region Methods: Public

	public override void InitializeOutputs()
	{
		Controller.OutputsStatesRequestSupported = true;
	}

	public override List<DigitalPort> GetOutputsStates()
	{
		string responseStr = CameraCommandSender.ExecutePostRequest(cmdUrlTail, _connParams, "/cgi-bin/getxml", "cmd=get;func=sensorCfgEx");

		DigitalPort digitalPort = SensorOutputParser.ParseOutputState(responseStr);
		List<DigitalPort> results = new List<DigitalPort> { digitalPort };
		return results;
	}

	public override void SetOutputState(int port, int newState)
	{
		// Only the state goes into the body, e.g. newState 1 gives
		// "cmd=sensoroutput;sendetIOtype=1;"; the port argument is not sent.
		string requestData = string.Format("cmd=sensoroutput;sendetIOtype={0};", newState);
		CameraCommandSender.ExecutePostRequest(cmdUrlTail, _connParams, @"/cgi-bin/alarmCfgEx", requestData);
	}

	#endregion Methods

	#region Fields

	private static readonly HttpRequester cmdUrlTail = new HttpRequester();

	#endregion Fields
}
