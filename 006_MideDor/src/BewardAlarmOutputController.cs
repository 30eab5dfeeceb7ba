using System;

using Gardalor;
using Gardalor.RealTimeFrameProviding;


/// <summary>
/// Управление выходами.
/// </summary>
internal class BewardAlarmOutputController : DigitalOutputsBase
{
    #region Constructor

    public BewardAlarmOutputController(ConnectionParameters conParams) : base(conParams)
    {
    }

    #endregion

    #region IOutputControlTuner

    public override void SetAlarmOutput(int output, int status)
    {
        HttpRequestHelper.ExecuteGetRequest(HttpResponseReader, ConParams,
            String.Format("/cgi-bin/alarmout_cgi?action=set&Output={0}&user={1}&pwd={2}&Status={3}", output, ConParams.Login, ConParams.Password, status));
    }

    #endregion
}
