/*
 * Drives a camera's alarm and auxiliary outputs through HTTP CGI requests. Reinitialization must
 * run first. It fetches /cgi-bin/getdata once and parses that text into two lists of camera
 * terminal numbers, one for alarm outputs and one for auxiliary outputs. SetOutput turns the
 * zero-based output id into a camera terminal number. It picks the CGI script and the post body by
 * checking which list holds that number, then sends a POST. Ids found in neither list send
 * nothing.
 */
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Panasonic.Models.IO;

internal class PanasonicIPro_IPCameraController_Ext_PersistentAlarmIO : DigitalOutputsControllerBase
{
    private readonly List<int> alarmInputs = new List<int>();
    private readonly List<int> auxInputs = new List<int>();

    public PanasonicIPro_IPCameraController_Ext_PersistentAlarmIO(ConnectionParameters conParams)
        :base(conParams)
    { }

    public override void Reinitialization()
    {
        Capabilities.ImpulseModeSupports = false;

        // Clearing first keeps repeated reinitialization from piling up duplicate numbers.
        alarmInputs.Clear();
        auxInputs.Clear();

        var genResStr = HttpRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams, "/cgi-bin/getdata");
        var alarmInList = OutputModeParser.ParseAlarmOutputIndexes(genResStr, OutputMode.AlarmOutput);
        this.alarmInputs.AddRange(alarmInList);

        var auxInList = OutputModeParser.ParseAlarmOutputIndexes(genResStr, OutputMode.AuxOutput);
        this.auxInputs.AddRange(auxInList);
    }

    public override void SetOutput(int outputId, int outputState)
    {
        // Output ids are zero-based and camera terminals one-based, so outputId 0 addresses
        // terminal 1.
        int camAlarmInputId = outputId + 1;

        string cgiScriptName;
        string postData;

        // The alarm list is checked first, so a number present in both lists is driven as an alarm
        // output.
        if (this.alarmInputs.Contains(camAlarmInputId))
        {
            cgiScriptName = "/cgi-bin/alarm_out";

            // Only state 1 gives "open"; every other value, including 0, gives "close".
            string alarmOutState = (outputState == 1) ? "open" : "close";
            postData = this.GeneratePostDataForAlarmOut(alarmOutState, camAlarmInputId);
        }
        else if (this.auxInputs.Contains(camAlarmInputId))
        {
            cgiScriptName = "/cgi-bin/pioctrl";

            // Only state 1 gives "nc"; every other value gives "no".
            string auxOutState = (outputState == 1) ? "nc" : "no";
            postData = this.GeneratePostDataForPioCtrl(auxOutState, camAlarmInputId);
        }
        else
        {
            return;
        }

        HttpRequestExecutor.ExecutePostRequest(CommandExecutor, ConParams, cgiScriptName, postData);
    }

    /// <summary>
    /// Virtual so that a derived controller can send a different body while keeping the same script
    /// choice.
    /// </summary>
    protected virtual string GeneratePostDataForAlarmOut(string alarmOutState, int camAlarmInputId)
    {
        return string.Format("alarm_trm=latch&initial={0}&alarm_outnum={1}", alarmOutState, camAlarmInputId);
    }

    protected virtual string GeneratePostDataForPioCtrl(string auxOutState, int camAlarmInputId)
    {
        return string.Format("almtrm={0}&almtrmno={1}", auxOutState, camAlarmInputId);
    }
}
