using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// Опрос тревожного входа камеры.
/// </summary>
public class AlarmInputPoller : FrameProviderBase9
{
    private const int TIMEOUT_IN_MS = 200;

    /// <summary>
    /// Volatile so that a stop from another thread is seen by the poll loop.
    /// </summary>
    private volatile bool _isWorked;
    private bool _isEventMotion;

    public AlarmInputPoller(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // Port 80 is used when the address has none.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        auxiliaryText = "/cgi-bin/action.fcgi?api=get_setup.event.status";
        auxiliaryLabel = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        // Reset so that the first active reading after a start raises an event.
        _isEventMotion = false;
        return _isWorked = true;
    }

    protected override void ClearSources()
    {
        _isWorked = false;
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken token)
    {
        // One poll every 200 ms at most.
        var ltimer = new FramePacer2(TIMEOUT_IN_MS);
        while (_isWorked)
        {
            var response = CameraHttpClient3.GetLines(credentials, auxiliaryLabel);
            // The fourth response line is expected to hold rise_alarm. A shorter response throws.
            var message = ConfigParser.ExtractValue(response[3], "rise_alarm", new[] { '=' }, new[] { ' ' });

            RaiseAlarmEvent(message);
            ltimer.WaitIfNeeded();
        }
    }

    private void RaiseAlarmEvent(string message)
    {
        // Events fire only on changes, so a steady input is reported once. An empty value throws.
        if (message[0] == '1')
        {
            if (!_isEventMotion)
            {
                OnInputSignalLevelChanged(0, 1);
                _isEventMotion = true;
            }
        }
        else if (message[0] == '0')
        {
            if (_isEventMotion)
            {
                OnInputSignalLevelChanged(0, 0);
                _isEventMotion = false;
            }
        }
    }
}
