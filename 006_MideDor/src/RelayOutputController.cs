using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;

/// <summary>
/// Relay output controller of the IP camera
/// </summary>
internal class ThreadRelayOutputController : AlarmControllerBase
{
    private string _threadID;
    private readonly Func<string> _getThreadId;
    private const string _urlSetPort = "/RelayOut.set?RELAYOUT[0]={0}&THREAD_ID={1}";
    private const string _urlGetPorts = "/info.get?RelayOutStatus";

    /// <summary>
    /// Constructor. Contains open connection parameters 
    /// </summary>
    /// <param name="getThreadId">getting а stream identification</param>
    /// <param name="conParams">connection parameters</param>
    public ThreadRelayOutputController(Func<string> getThreadId, ConnectionParameters conParams) : base(conParams)
    {
        _getThreadId = getThreadId;
    }


    /// <summary>
    /// Refreshes the stream identification used by the output commands
    /// </summary>
    public override void Reinitialization()
    {
        // SetOutputState reads this value. Until this method runs it is null, and String.Format
        // writes a null argument as an empty THREAD_ID.
        _threadID = _getThreadId();
    }
    
    /// <summary>
    /// Defines the capabilities of the controller for the device.  
    /// </summary>
    /// <returns></returns>
    public override DigitalOutputsCapabilities GetCapabilities()
    {
        Capabilities.OutputsStatesRequestSupported = true;
        return Capabilities;
    }

    /// <summary>
    ///The method for obtaining the status of outputs. 
    /// This method does not provide initialization, it uses the initialized connection for obtaining the statuses of outputs. 
    /// </summary>
    /// <returns></returns>
    public override List<DigitalPort> GetOutputsStates()
    {
        var requestGetPorts = new RequestSettings(ConParams, _urlGetPorts);
        var webResponse = WebRequestFactory.CreateGetRequest(requestGetPorts);
        var portStates = CommandExecutor.DownloadString(webResponse, null, null, null);

        // A null or empty reply raises an exception instead of returning an empty list.
        if (string.IsNullOrEmpty(portStates))
            throw new DigitalOutputsControllerException("Incorrect camera response when trying to obtain digital output states");

        // Takes the digits right after "RelayOutA=[", so "RelayOutA=[1]" gives "1".
        var analyzeDataReply = Regex.Match(portStates, "(?<=RelayOutA=\\[)\\d+");
        
        if (string.IsNullOrEmpty(analyzeDataReply.Value))
            throw new DigitalOutputsControllerException("Failed to paint the response of the camera and get the states of digital outputs ");

        // Only port 0 is reported, matching the single RELAYOUT[0] that SetOutputState writes.
        return new List<DigitalPort>
        {
            new DigitalPort (0, int.Parse(analyzeDataReply.Value))
        };
    }

    /// <summary>
    /// Forming and execution of the query. It includes an error analysis and throwing an exception in case of any errors
    /// </summary>
    /// <param name="output">output number</param>
    /// <param name="state">state written to the relay output</param>
    public override void SetOutput(Int32 output, Int32 state)
    {
        // The output number is not part of the URL, so the state always goes to RELAYOUT[0].
        var url = String.Format(_urlSetPort, state, _threadID);
        var request = new RequestSettings(ConParams, url);
        // This write asks for credentials; the status read in GetOutputsStates does not.
        request.SetUseCredentials(true);
        var webResponse = WebRequestFactory.CreateGetRequest(request);
        var answer = CommandExecutor.DownloadString(webResponse, null, null, null);

        // The change counts as done only when the reply contains "success", in any letter case.
        if (string.IsNullOrEmpty(answer) || answer.IndexOf("success", StringComparison.InvariantCultureIgnoreCase) == -1)
            throw new DigitalOutputsControllerException("Unsuccessful attempt to change the state of digital output");
    }
}
