/*
 * Switches a device's digital alarm outputs. Each SetOutput call sends one HTTP GET to the
 * alarm-output CGI through the base class's command executor.
 */
using System;

using Gardalor;
using Gardalor.RealTimeFrameProviding;


/// <summary>
/// Управление выходами.
/// </summary>
internal class BewardAlarmOutputController : DigitalOutputsControllerBase
{
    #region Constructor

    public BewardAlarmOutputController(ConnectionParameters conParams) : base(conParams)
    {
    }

    #endregion

    #region IOutputControlTuner

    public override void SetOutput(int output, int status)
    {
        // A null login or password becomes empty text, and both are URL-escaped so reserved
        // characters cannot break the query string.
        HttpRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams,
            String.Format("/cgi-bin/alarmout_cgi?action=set&Output={0}&user={1}&pwd={2}&Status={3}", output, Uri.EscapeDataString(ConParams.Login ?? string.Empty), Uri.EscapeDataString(ConParams.Password ?? string.Empty), status));
    }

    #endregion
}
