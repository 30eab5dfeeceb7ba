/*
 * Polls the camera's HTTP event-status page at a fixed pace and turns the "rise_alarm" value into
 * alarm events for input 0. It raises an event only when the reported state changes. StartPolling
 * resets the remembered state and enables the loop. StopPolling clears the flag, so PollLoop
 * leaves after its current pass.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// Опрос тревожного входа камеры.
/// </summary>
public class AlarmInputPoller : FrameProviderBase9
{
    private const int TIMEOUT_IN_MS = 200;

    private volatile bool _isWorked;
    /// <summary>
    /// Remembers the last reported state, so repeated '1' or '0' readings raise nothing.
    /// </summary>
    private bool _isEventMotion;

    public AlarmInputPoller(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // If the address has no port part, the fallback "80" is parsed; the host falls back to the
        // whole address.
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path = "/cgi-bin/action.fcgi?api=get_setup.event.status";
        ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);
    }

    protected override bool StartPolling()
    {
        _isEventMotion = false;
        return _isWorked = true;
    }

    protected override void StopPolling()
    {
        _isWorked = false;
    }

    protected override void PollLoop()
    {
        var ltimer = new FramePacer(TIMEOUT_IN_MS);
        while (_isWorked)
        {
            var response = HttpHelper3.GetResponseLines(CameraCredentials, ContentBase);
            // Only the fourth response line (index 3) is searched for rise_alarm, with '=' and ' '
            // passed as separators.
            var message = ConfigParser.ExtractValue(response[3], "rise_alarm", new[] { '=' }, new[] { ' ' });

            RaiseAlarmEvent(message);
            ltimer.Wait();
        }
    }

    private void RaiseAlarmEvent(string message)
    {
        // A value starting with anything other than '1' or '0' leaves the state and events
        // unchanged.
        if (message[0] == '1')
        {
            if (!_isEventMotion)
            {
                RaiseAlarmEvent(0, 1);
                _isEventMotion = true;
            }
        }
        else if (message[0] == '0')
        {
            if (_isEventMotion)
            {
                RaiseAlarmEvent(0, 0);
                _isEventMotion = false;
            }
        }
    }
}
