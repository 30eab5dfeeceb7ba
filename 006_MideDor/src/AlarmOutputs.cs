/*
 * Drives a device's alarm output over HTTP. Every state change is a form POST of "testout=" plus a
 * two-digit code to the same CGI path on the configured address. A state change can be a reset, a
 * single level or a timed run of impulses. The port number is not put into any request.
 */
using System;
using ConnectionParameters = Gardalor.RealTimeFrameProviding.ConnectionParameters;
using NetworkCredential = System.Net.NetworkCredential;

public class AlarmOutputs : DigitalOutputsControllerBase
{
    public AlarmOutputs(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override void Reinitialization()
    {
        HttpDeviceHelper.PostFormText(Credential, String.Format("http://{0}{1}", Address, "/cgi-bin/ns_test_alarmout.cgi"), "testout=" + LevelToCode(0), System.Text.Encoding.ASCII);
        Capabilities.ImpulseModeSupports = false;
    }

    public override void SetOutput(int portNumber, int level)
    {
        HttpDeviceHelper.PostFormText(Credential, String.Format("http://{0}{1}", Address, "/cgi-bin/ns_test_alarmout.cgi"), "testout=" + LevelToCode(level), System.Text.Encoding.ASCII);
    }

    public override void SetOutput(int portNumber, Gardalor.IpDevices.IO.DigitalImpulse[] impulses)
    {
        for (int i = 0; i < impulses.Length; i++)
        {
            HttpDeviceHelper.PostFormText(Credential, String.Format("http://{0}{1}", Address, "/cgi-bin/ns_test_alarmout.cgi"), "testout=" + LevelToCode(impulses[i].Level), System.Text.Encoding.ASCII);
            // Each impulse's level is held for its Duration before the next POST. After the loop
            // the output stays at the last impulse's level.
            ThreadHelper.SleepSafely(impulses[i].Duration);
        }
    }

    /// <summary>
    /// Maps level 1 to "10" and every other value, including 0 and negatives, to "20". So
    /// Reinitialization posts "20".
    /// </summary>
    private string LevelToCode(int level)
    {
        if (level == 1)
            return "10";
        else
            return "20";
    }
}
