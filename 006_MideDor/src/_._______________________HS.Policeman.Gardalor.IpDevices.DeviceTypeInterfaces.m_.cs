/*
 * Controls a camera's relay outputs. Reading states is delegated to the low-level provider built
 * in output mode, while setting a state sends one RCP write request directly. Reinitialization
 * must run before GetOutputsStates returns any ports. Callers use 0-based output numbers, and the
 * device uses 1-based ones.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm;
using MideDor.DevCon.Bosch.RemoteControlProtocol;

internal class BoschAlarmOutputs : DigitalOutputsControllerBase
{
    private readonly Bosch_DigitalInputsDataProviderLowLevel _relayOutputController;
    public BoschAlarmOutputs(ConnectionParameters conParams):base(conParams)
    {
        Capabilities.OutputsStatesRequestSupported = true;
        // Uses the base class's connection parameters and command executor, so reads and writes
        // share one connection setup.
        _relayOutputController = new Bosch_DigitalInputsDataProviderLowLevel(AlarmType.DigitalOutput, ConParams, CommandExecutor);
    }

    public override void Reinitialization()
    {
        _relayOutputController.InitAlarmStatesRetrieving();
    }
    public override void SetOutput(int number, int status)
    {
        // Converts a 0-based caller index to the device's 1-based number, e.g. output 0 is sent as
        // num=1.
        int correctNum = number + 1;
        // The payload is appended by hand as the integer status after the base RCP query.
        string cgiCommand = RcpCommandHelper.CreateRcpString(Bosch_RCP_Commands.CONF_RELAY_OUTPUT_STATE,
                                                             Bosch_RCP_PayloadType.F_FLAG,
                                                             Bosch_RCP_Direction.WRITE,
                                                             correctNum) + string.Format("&payload={0}", status);
        var command = new RequestSettings(ConParams, cgiCommand);

        var request = WebRequestFactory.CreateGetRequest(command);
        // The response is discarded; only a thrown exception signals failure.
        CommandExecutor.DownloadString(request, null, null, null);
    }

    public override List<DigitalPort> GetOutputsStates()
    {
            return _relayOutputController.GetOutputsStates();
    }
}
