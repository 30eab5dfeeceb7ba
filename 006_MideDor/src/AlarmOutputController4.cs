/*
 * Drives the device's alarm output over HTTP. Only output 0 is acted on, by requesting the
 * forcealarm CGI with "on" for state 1 and "off" for any other state. Reinitialization reports
 * impulse mode as unsupported.
 */
using System;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class AlarmOutputController4 : DigitalOutputsControllerBase
{
    public AlarmOutputController4(ConnectionParameters conParam)
        : base(conParam)
    {
    }

    public override void Reinitialization()
    {
        this.Capabilities.ImpulseModeSupports = false;
    }

    public override void SetOutput(int alarmId, int alarmSignalState)
    {
        if (alarmId == 0)
        {
            HttpDeviceHelper.GetTextWithOptions(Credential, String.Format("http://{0}{1}", Address, "/cnb-cgi/setAlarmCtrl?forcealarm=" + ToAlarmStateText(alarmSignalState)));
        }
    }

    /// <summary>
    /// Only exactly 1 maps to "on", so 0, 2 and negative states all send "off".
    /// </summary>
    private String ToAlarmStateText(int state)
    {
        if (state == 1)
        {
            return "on";
        }

        return "off";
    }
}
