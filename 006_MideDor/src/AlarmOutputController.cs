/*
 * Turns an alarm output on or off by posting an XML action with status true or false to that
 * output's ManualAlarmOut path.
 */
using Gardalor.RealTimeFrameProviding;

internal class ManualAlarmOutController : AlarmControllerBase
{
    private const string ManualAlarmOutRequestTemplate =
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n\t\t\t<config version=\"1.0\" xmlns=\"http://www.ipc.com/ver10\">\r\n\t\t\t\t<action>\r\n\t\t\t\t\t<status>{0}</status>\r\n\t\t\t\t</action>\r\n\t\t\t</config>";

    public ManualAlarmOutController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override void SetOutput(int alarmIndex, int value)
    {
        // The device numbers outputs from one, so index 0 addresses /ManualAlarmOut/1.
        int alarmNumber = alarmIndex + 1;
        string status = value == 0 ? "false" : "true";
        string commandPath = string.Format("/ManualAlarmOut/{0}", alarmNumber);
        string requestContent = string.Format(ManualAlarmOutRequestTemplate, status);
        CgiRequestExecutor.ExecutePostRequest(CommandExecutor, ConParams, commandPath, requestContent);
    }
}
