using System;

using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class AlarmOutputController4 : DigitalOutputsBase
{
    public AlarmOutputController4(ConnectionParameters conParam)
        : base(conParam)
    {
    }

    public override void InitCapabilities()
    {
        // Only steady on/off states are offered, with no impulse mode.
        this.DeviceCapabilities2.ImpulseModeSupports = false;
    }

    public override void SetAlarmOutput(int alarmId, int alarmSignalState)
    {
        // Only output 0 is driven; other ids are ignored.
        if (alarmId == 0)
        {
            CameraHttpClient3.SendRequest(NetCredentials, String.Format("http://{0}{1}", DeviceAddress, "/cnb-cgi/setAlarmCtrl?forcealarm=" + ToAlarmStateText(alarmSignalState)));
        }
    }

    private String ToAlarmStateText(int state)
    {
        // Any state other than 1 is sent as "off".
        if (state == 1)
        {
            return "on";
        }

        return "off";
    }
}
